using System;
using System.Globalization;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Builds a request for a slice of the ID list of one stored data type in one logical
    /// partition, and decodes the slice the radio sends back. It also implements
    /// ISuperBundlerMessage, so it reports its largest reply size for bundled reads.
    /// </summary>
    public class RcmpReadIshIDSet : RcmpBaseMessage, ISuperBundlerMessage
    {
        private byte m_LogicalPartition;
        private ushort m_Type;
        private ushort m_NumberOfIDs;
        private ushort m_Offset;
        private ushort m_TotalIdCount;
        private ushort[] m_IDs;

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
        /// Total number of IDs available for this Type
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort TotalIdCount { get { return m_TotalIdCount; } }

        /// <summary>
        /// Number of IDs to read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        private ushort NumberOfIDs { get { return m_NumberOfIDs; } set { m_NumberOfIDs = value; } }

        /// <summary>
        /// Starting offset from which the IDs are to be read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        private ushort Offset { get { return m_Offset; } }

        /// <summary>
        /// List of IDs read from the ISH
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort[] IDs { get { return m_IDs; } }

        /// <summary>
        /// Stores the request fields only. The reply decode later overwrites the same fields with
        /// the values the radio echoes back.
        /// </summary>
        public RcmpReadIshIDSet(
            byte logicalPartition,
            ushort type,
            ushort numberOfIDs,
            ushort offset
        )
        {
            // The opcode set here is also used in DecodeReplyMessage, OR'ed with the reply flag,
            // to check that the reply belongs to this command.
            Opcode = (ushort)RcmpOpcode.OP_READ_ISH_ID_SET;

            m_LogicalPartition = logicalPartition;
            m_Type = type;
            m_NumberOfIDs = numberOfIDs;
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
            // The fields go out in this order: opcode, partition, type, count, offset. The decode
            // below reads them back in the same order, plus the total count and the ID bytes, so
            // both sides must change together.
            return RcmpCommon.ConstructBytes(buffer, offset,
                Opcode,
                m_LogicalPartition,
                m_Type,
                m_NumberOfIDs,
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
            // The reply opcode is the command opcode with the reply flag set, so a reply to a
            // different command does not match.
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (this.ReplyResult != RcmpReplyResult.Success)
            {
                // A failed header is only logged. The decode below still runs whenever the reply
                // is longer than the basic header, so a caller must check ReplyResult before
                // trusting the fields.
                TraceLogger.Instance.WriteWarning("Read ISH ID Failure: " + this.ReplyResult);
            }

            // A reply that holds only the basic header carries no payload. In that case the fields
            // keep their request values and IDs stays null.
            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                // These slots are type templates for DecodeBytes, and their order must match the
                // reply layout: partition byte, four ushorts, then the raw ID bytes.
                object[] results = new object[] {
                    RcmpCommon.byteObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.byteArrayObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize,
                    results);
                m_LogicalPartition = (byte)results[0];
                m_Type = (ushort)results[1];
                m_NumberOfIDs = (ushort)results[2];
                m_Offset = (ushort)results[3];
                m_TotalIdCount = (ushort)results[4];

                byte[] rawIDs = (byte[])results[5];
                // Every two bytes hold one ID, so an odd trailing byte is dropped. For example, 7
                // raw bytes give 3 IDs.
                m_IDs = new ushort[rawIDs.Length / sizeof(ushort)];
                // Each ID is read high byte first. The pair 0x01, 0x02 gives 0x0102, which is 258.
                for (int i = 0; i < m_IDs.Length; i++) m_IDs[i] = (ushort)(rawIDs[i * 2] * 256 + rawIDs[i * 2 + 1]);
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
                // The reply holds two bytes per requested ID on top of the header. For example, a
                // request for 10 IDs gives 12 + 20 = 32 bytes.
                return HeaderSize + (2 * m_NumberOfIDs);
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
                // This sums to 2 + 1 + 1 + 8 = 12 bytes: a ushort and two bytes, followed by four
                // ushorts.
                return
                (
                    sizeof(ushort) + sizeof(byte) +
                    sizeof(byte) +
                    (sizeof(ushort) * 4)
                );
            }
        }

        /// <summary>
        /// The string reads back whatever the fields hold at the time, so after a decode it shows
        /// the radio's echoed values, not the request.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture,
                                 "{0}(Partition={1},Type={2},NumberOfIDs={3},Offset={4},TotalIdCount={5},ReplyResult={6})",
                                 this.GetType().Name,
                                 this.LogicalPartition,
                                 this.IshType,
                                 this.NumberOfIDs,
                                 this.Offset,
                                 this.TotalIdCount,
                                 this.ReplyResult
                );
        }
    }
}
