using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Reads or writes tuning values of one type. Read operations send no values, and write
    /// operations must send them.
    /// </summary>
    public class RcmpSoftpot : RcmpBaseMessage
    {
        private byte m_Operation;
        private byte m_Type;
        private byte[] m_Values;

        /// <summary>
        /// Operation to do with the soft pots.
        /// Ensure that the “IsSuccessful” method of the RcmpMessage class is called 
        /// before reading this value.
        /// </summary>
        private byte Operation
        {
            get { return m_Operation; }
        }

        /// <summary>
        /// Type of the soft pot value to be written/read
        /// Made property private because it is not required in the commands.
        /// </summary>
        private byte Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Soft pot value.
        /// </summary>
        private byte[] Values
        {
            get
            {
                byte[] valuesCopy = null;

                if (m_Values != null)
                {
                    valuesCopy = new byte[m_Values.Length];

                    System.Buffer.BlockCopy(m_Values, 0, valuesCopy, 0, m_Values.Length);
                }

                return valuesCopy;
            }
        }


        /// <summary>
        /// The values array is kept by reference, so the caller should not change it before the
        /// command is built.
        /// </summary>
        public RcmpSoftpot(
            byte operation,
            byte type,
            byte[] values
        )
        {
            Opcode = (ushort)RcmpOpcode.OP_SOFT_POT;

            m_Operation = operation;
            m_Type = type;
            m_Values = values;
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
            // Operations not named in either list pass both checks, and values are sent only if
            // they are present.
            if (m_Operation == (byte)OperationType.OP_READ ||
                m_Operation == (byte)OperationType.OP_READ_MILITARY_RSSI ||
                m_Operation == (byte)OperationType.OP_READ_TX_ERROR ||
                m_Operation == (byte)OperationType.OP_READ_RX_ERROR
            )
            {
                if (m_Values != null)
                    throw new ArgumentException("For read operations, Values must be null");
            }
            else if (m_Operation == (byte)OperationType.OP_WRITE ||
                     m_Operation == (byte)OperationType.OP_WRITE_PROTECT)
            {
                if (m_Values == null)
                    throw new ArgumentException("For write operations, Values must not be null");
            }

            // The values bytes follow the operation and type bytes.
            if (m_Values != null)
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Operation, m_Type, m_Values);

            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Operation, m_Type);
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
            if (this.ReplyResult == RcmpReplyResult.Success)
            {
                // The template order must match the reply layout: operation byte, type byte, then
                // the value bytes.
                object[] results = new object[] {
                    RcmpCommon.byteObj, RcmpCommon.byteObj, RcmpCommon.byteArrayObj };
                RcmpCommon.DecodeBytes(replyBuffer,
                    offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                    length - RcmpCommon.RcmpBasicReplyHeaderSize,
                    results);

                // The reply's operation, type and values replace the request values. The Values
                // getter returns a copy of them.
                m_Operation = (byte)results[0];
                m_Type = (byte)results[1];
                m_Values = (byte[])results[2];
            }
        }
    }
}
