using System;
using System.Globalization;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Builds a request to read part of one stored data item, chosen by partition, type and ID,
    /// starting at a byte offset. It decodes the reply into the item's total size and the bytes
    /// returned.
    /// </summary>
    public class RcmpReadIshItem : RcmpBaseMessage, ISuperBundlerMessage
    {
        private byte m_LogicalPartition;
        private ushort m_Type;
        private ushort m_ID;
        private ushort m_NumberOfBytes;
        private ushort m_Offset;

        private ushort m_ItemSize;
        private byte[] m_Data;

        /// <summary>
        /// Logical Partition being read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public byte LogicalPartition { get { return m_LogicalPartition; } }

        /// <summary>
        /// ISH Type being read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort IshType { get { return m_Type; } }

        /// <summary>
        /// ISH ID being read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort IshID { get { return m_ID; } }

        /// <summary>
        /// Total Size of the ISH Item in the radio.
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort ItemSize { get { return m_ItemSize; } }
      
        /// <summary>
        /// Request how many bytes of the ISH Item should be read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        private ushort NumberOfBytes { get { return m_NumberOfBytes; } }

        /// <summary>
        /// Starting offset from which the Item is to be read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort Offset { get { return m_Offset; } }
        
        /// <summary>
        /// Actual Data of the Item that was read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public byte[] Data { get { return m_Data; } }

     
        /// <summary>
        /// Stores the request fields only. A reply that carries a payload overwrites them with the
        /// values the radio echoes back.
        /// </summary>
        public RcmpReadIshItem(
            byte logicalPartition,
            ushort type,
            ushort id,
            ushort numberOfBytes,
            ushort offset
        )
        {
            // This opcode is reused when checking the reply header, where the reply flag is added
            // to it.
            Opcode = (ushort)RcmpOpcode.OP_READ_ISH_ITEM;

            m_LogicalPartition = logicalPartition;
            m_Type = type;
            m_ID = id;
            m_NumberOfBytes = numberOfBytes;
            m_Offset = offset;
        }

        /// <summary>
        /// Encodes the given input parameters into a buffer that is ready to be sent over the air to the radio.
        /// Each RCMP message usually defines its own custom encoding that is defined in the R2000 specifcation. 
        /// </summary>
        /// <param name="buffer">A byte buffer, where the RCMP Message Command needs to be built.</param>
        /// <param name="offset">An offset in the byte buffer from which the RCMP commmand needs to be built.</param>
        /// <returns></returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The fields go out in this order: opcode, partition, type, ID, byte count, offset.
            // The decoder expects the same order echoed back, followed by the item size and the
            // data.
            return RcmpCommon.ConstructBytes(buffer, offset,
                Opcode,
                m_LogicalPartition,
                m_Type,
                m_ID,
                m_NumberOfBytes,
                m_Offset
            );
        }

        /// <summary>
        /// Decodes the reply message that is read from the radio into its corresponding components as defined in the 
        /// R2000 specification. After successfully decoding the reply, you should be able to set the ReplyResult to
        /// indicate if the RCMP reply from the R2000 Radio is correct or if the radio has rejected the Reply for some 
        /// reason. Please refer to the RcmpReplyResult enumeration for valid replies
        /// </summary>
        /// <param name="replyBuffer">A buffer that contains the reply received from a Radio</param>
        /// <param name="offset">An offset from which the Reply should be decoded</param>
        /// <param name="length">The length of the bytes to be decoded in the Reply Buffer./param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The expected reply opcode is the command opcode with the reply flag set.
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (this.ReplyResult != RcmpReplyResult.Success)
            {
                // Failure is only logged. The payload decode below still runs whenever the reply
                // is longer than the header, so ReplyResult must be checked before Data is used.
                TraceLogger.Instance.WriteWarning("Read ISH Item Failure: " + this.ReplyResult);
            }

            // With a header-only reply, Data stays null and ItemSize stays zero.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
			{
				// The template order must match the reply layout: partition byte, five ushorts,
				// then the remaining bytes as the item data.
				object[] results = new object[] {
					RcmpCommon.byteObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.byteArrayObj };
				RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize,
					results);
				m_LogicalPartition = (byte)results[0];
				m_Type = (ushort)results[1];
				m_ID = (ushort)results[2];
				m_NumberOfBytes = (ushort)results[3];
				m_Offset = (ushort)results[4];
				// ItemSize is the full size of the item in the radio, which can be larger than the
				// slice returned in Data. Reading the whole item takes repeated calls with the
				// offset moved forward.
				m_ItemSize = (ushort)results[5];

				m_Data = (byte[])results[6];
			}
        }

        /// <summary>
        /// Returns the size of the maximum possible message size that a RCMP message will generate for the command described by
        /// this class. For example, when reading the Set, the length of the message is calculated by multiplying the number of ids to read
        /// by the size of the ushort and adding the result to the length of the basic Message Header, when reading the Item, the message length is simply the
        /// length of the basic Message Header added to the length of the Item being read. This helps in allocating appropriately sized buffers for the RCMP messages
        /// that are going to be read over the air. Use this method in combination with the Bundled RCMP Message Support where large number of items need to be read, you
        /// can use this method in combination with ISH Sizer or the total number of ISH Item or Sets to get a fairly precise size. 
        /// </summary>
        public int MaxMessageSize
        {
            get
            {
                // The reply holds one byte per requested byte on top of the header. For example,
                // asking for 100 bytes gives 14 + 100 = 114.
                return HeaderSize + m_NumberOfBytes;
			}
        }

        /// <summary>
        /// Returns the size of the Header of the RCMP message description by this class.
        /// Bundling or other specific needs may make use of this method.
        /// </summary>
        public static int HeaderSize
        {
            get
            {
                // This sums to 2 + 1 + 1 + 10 = 14 bytes: a ushort and two bytes, followed by five
                // ushorts.
                return

                (
                  sizeof(ushort) + sizeof(byte) +
                  sizeof(byte) +
                  (sizeof(ushort) * 5)
                );
            }
        }

        /// <summary>
        /// After a decode, these values are the radio's echoed fields.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture,
                                 "{0}(Partition={1},Type={2},ID={3},NumberOfBytes={4},Offset={5},ItemSize={6},ReplyResult={7})",
                                 this.GetType().Name,
                                 this.LogicalPartition,
                                 this.IshType,
                                 this.IshID,
                                 this.NumberOfBytes,
                                 this.Offset,
                                 this.ItemSize,
                                 this.ReplyResult
                );
        }
    }
}
