using System;
using System.Globalization;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Reads or writes the model number. On write, the text is sent after the operation byte. On
    /// read, only the operation byte is sent.
    /// </summary>
    public class RcmpReadWriteModelNumber : RcmpBaseMessage, ISuperBundlerMessage
    {
        private string m_ModelNumber;
        private readonly byte m_Operation;

        /// <summary>
        /// This is the longest model number accepted at construction, and it is also the payload
        /// used to size the reply.
        /// </summary>
        private const int MaxModelNumberLength = 17;

        /// <summary>
        /// This gets the model number.
        /// </summary>
        /// <remarks>
        /// This is only valid if a result message has been returned and is successful.
        /// </remarks>
        public string ModelNumber { get { return m_ModelNumber; } }

        public RcmpReadWriteModelNumber(
            byte operation,
            string modelNumber
        )
        {
            // A null model number is allowed here. BuildCommandMessage decides whether null is
            // valid for the chosen operation.
            if ((modelNumber != null) && (modelNumber.Length > MaxModelNumberLength))
            {
                throw new ArgumentException(String.Format(
                                                CultureInfo.InvariantCulture,
                                                "modelNumber is longer than MaxModelNumberLength. {0} > {1}",
                                                modelNumber.Length,
                                                MaxModelNumberLength));
            }

            Opcode = (ushort)RcmpOpcode.OP_READ_WRITE_MODEL_NO;

            m_ModelNumber = modelNumber;
            m_Operation = operation;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // A read must carry no model number, and a write must carry one. Any other operation
            // value skips both checks and sends whatever is present.
            if (m_Operation == (byte)ReadWriteOperationType.READ)
            {
                if (m_ModelNumber != null) throw new ArgumentException("Argument for model number is not null for Read Operations");
            }
            else if (m_Operation == (byte)ReadWriteOperationType.WRITE)
            {
                if (m_ModelNumber == null) throw new ArgumentException("Argument for model number is null for Write Operations");
            }

            if (m_ModelNumber == null)
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Operation);
            else
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Operation, m_ModelNumber);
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
                // The empty string only tells DecodeBytes to read a string field.
                object[] results = new object[] { string.Empty };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize,
                                                          length - RcmpCommon.RcmpBasicReplyHeaderSize, results);

                // On success this replaces the model number given to the constructor.
                m_ModelNumber = (string)results[0];
            }
        }

        public int MaxMessageSize
        {
            get
            {
                // This is the header size plus the longest model number, with no room for
                // operation bytes.
                return RcmpCommon.RcmpBasicReplyHeaderSize + MaxModelNumberLength;
            }
        }
    }
}
