/*
 * Writes one chunk of an ISH item. The constructor requires the data and checks that numberOfBytes
 * matches its length. It stores all fields and, for a dual write, moves the target to the next
 * partition. BuildCommandMessage sends the fields in a fixed order. Any reply longer than the
 * header overwrites every field except the data from the echoed values. MaxMessageSize lets a
 * bundling caller reserve room for the header plus the data.
 */
using System;
using System.Globalization;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Command used to write an ISH item.
    /// </summary>
    public class RcmpWriteIshItem : RcmpBaseMessage, ISuperBundlerMessage
    {
        /// <summary>
        /// The partition actually sent. It is already incremented when writeToDual is set.
        /// </summary>
        private byte m_LogicalPartition;

        private byte LogicalPartition
        {
            get
            {
                return m_LogicalPartition;
            }
        }

        private ushort m_Type;

        private ushort IshType
        {
            get
            {
                return m_Type;
            }
        }

        private ushort m_ID;

        private ushort IshID
        {
            get
            {
                return m_ID;
            }
        }

        private ushort m_ItemSize;

        private ushort ItemSize
        {
            get
            {
                return m_ItemSize;
            }
        }

        private ushort m_NumberOfBytes;

        private ushort NumberOfBytes
        {
            get
            {
                return m_NumberOfBytes;
            }
        }

        private ushort m_Offset;

        private ushort Offset
        {
            get
            {
                return m_Offset;
            }
        }

        private readonly byte[] m_Data;

        private byte[] Data
        {
            get
            {
                return m_Data;
            }
        }

        private readonly bool m_writeToDual;
        private bool WriteToDual
        {
            get
            {
                return m_writeToDual;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RcmpWriteIshItem(byte partition, ushort type, ushort id, ushort numberOfBytes, ushort offset, ushort itemSize, byte[] data, bool writeToDual)
        {
            // The opcode is the ISH opcode combined by OR with the write subcode.
            Opcode = (ushort)(RcmpOpcode.ISH | RcmpOpcode.WRITE_ISH_SUBCODE);

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The count field must describe exactly the bytes that follow it in the message.
            if (numberOfBytes != data.Length)
            {
                throw new ArgumentOutOfRangeException("numberOfBytes", "data size is not equal to numberOfBytes");
            }

            this.m_LogicalPartition = partition;
            this.m_writeToDual = writeToDual;
            this.m_Type = type;
            this.m_ID = id;
            this.m_NumberOfBytes = numberOfBytes;
            this.m_Offset = offset;
            this.m_ItemSize = itemSize;
            // The array is kept by reference, so changes the caller makes before the build are
            // sent.
            this.m_Data = data;

            // A dual write targets the next partition, so partition 2 becomes 3.
            if (m_writeToDual)
                m_LogicalPartition += 1;
        }

        /// <summary>
        /// Build RCMP write ISH message.
        /// </summary>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Wire order: partition, type, ID, byte count, offset, item size, then the data bytes.
            return RcmpCommon.ConstructBytes(buffer, offset,
                Opcode, m_LogicalPartition, m_Type, m_ID, m_NumberOfBytes, m_Offset, m_ItemSize, m_Data);
        }

        /// <summary>
        /// Decode RCMP reply message.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            
            // The echoed fields are decoded whenever the reply is longer than the header, even
            // when ReplyResult is not Success.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                object[] ret = new object[] { RcmpCommon.byteObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, ret);

                m_LogicalPartition = (byte)ret[0];
                m_Type = (ushort)ret[1];
                m_ID = (ushort)ret[2];
                m_NumberOfBytes = (ushort)ret[3];
                m_Offset = (ushort)ret[4];
                m_ItemSize = (ushort)ret[5];
            }
        }

        #region ISuperBundlerMessage Members

        /// <summary>
        /// size of the command
        /// </summary>
        public int MaxMessageSize
        {
            get
            {
                // The header plus the data length, so 100 data bytes give 114.
                return HeaderSize + m_Data.Length;
            }
        }

        /// <summary>
        /// Static method which gives the header size for
        /// this message type
        /// </summary>
        public static int HeaderSize
        {
            get
            {
                //2 (Opcode) + 1(Partition) + 2 (ishtype) + 2 (id) + 2 (numbytes)
                //+ 2 (offset) + 2(itemSize)  
                return 14;
            }
        }

        #endregion

        public override string ToString()
        {
            // Uses the invariant culture so the numbers format the same everywhere. It shows the
            // partition after any dual-write increment.
            return string.Format(CultureInfo.InvariantCulture, "{0}(Partition={1},Type={2},ID={3},NumberOfBytes={4},Offset={5},ItemSize={6},ReplyResult={7})", this.GetType().Name,
                this.LogicalPartition, this.IshType, this.IshID, this.NumberOfBytes, this.Offset, this.ItemSize, ReplyResult);
        }
    }
}
