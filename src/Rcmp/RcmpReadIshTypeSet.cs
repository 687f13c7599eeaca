using System;
using System.Globalization;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Rcmp
{
    public class RcmpReadIshTypeSet : RcmpBaseMessage, ISuperBundlerMessage
    {
        private byte m_LogicalPartition;
        private ushort m_NumberOfTypes;
        private ushort m_Offset;

        private ushort m_TotalTypeCount;
        private ushort[] m_Types;

        /// <summary>
        /// Logical Partition being read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        private byte LogicalPartition { get { return m_LogicalPartition; } }

        /// <summary>
        /// Total number of ISH Types in the given Logical Partition
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort TotalTypeCount { get { return m_TotalTypeCount; } }

        /// <summary>
        /// Number of Types to read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        private ushort NumberOfTypes { get { return m_NumberOfTypes; } set { m_NumberOfTypes = value; } }

        /// <summary>
        /// Starting offset from which the Types are to be read
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        private ushort Offset { get { return m_Offset; } }

        /// <summary>
        /// List of Types read from the ISH
        /// 
        /// Value is valid only when an Reply is received successfully
        /// </summary>
        public ushort[] Types { get { return m_Types; } }

        public RcmpReadIshTypeSet(
            byte logicalPartition,
            ushort numberofTypes,
            ushort offset
        )
        {
            Opcode = (ushort)RcmpOpcode.OP_READ_ISH_TYPE_SET;

            m_LogicalPartition = logicalPartition;
            m_NumberOfTypes = numberofTypes;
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
            return RcmpCommon.ConstructBytes(buffer, offset,
                Opcode,
                m_LogicalPartition,
                m_NumberOfTypes,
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
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (this.ReplyResult != RcmpReplyResult.Success)
            {
                TraceLogger.Instance.WriteWarning("Read ISH Type Failure: " + this.ReplyResult);
            }

            if (length > RcmpCommon.RcmpBasicReplyHeaderSize)
            {
                object[] results = new object[] {
                    RcmpCommon.byteObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.ushortObj, RcmpCommon.byteArrayObj };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize,
                    results);
                m_LogicalPartition = (byte)results[0];
                m_NumberOfTypes = (ushort)results[1];
                m_Offset = (ushort)results[2];
                m_TotalTypeCount = (ushort)results[3];

                byte[] rawTypes = (byte[])results[4];
                m_Types = new ushort[rawTypes.Length / sizeof(ushort)];
                for (int i = 0; i < m_Types.Length; i++) m_Types[i] = (ushort)(rawTypes[i * 2] * 256 + rawTypes[i * 2 + 1]);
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
            get { return HeaderSize + (2 * m_NumberOfTypes); }
        }

        /// <summary>
        /// Returns the size of the Header of the RCMP message description by this class.
        /// Bundling or other specific needs may make use of this method.
        /// </summary>
        public static int HeaderSize
        {
            get
            {
                return
                (
                    sizeof(ushort) + sizeof(byte) +
                    sizeof(byte) +
                    (sizeof(ushort) * 3)
                );
            }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture,
                                 "{0}(Partition={1},NumberOfTypes={2},Offset={3},TotalTypeCount={4},ReplyResult={5})",
                                 this.GetType().Name,
                                 this.LogicalPartition,
                                 this.NumberOfTypes,
                                 this.Offset,
                                 this.TotalTypeCount,
                                 this.ReplyResult
                );
        }
    }
}
