namespace Pritatro.Common.Communication.Rcmp
{
    using Pritatro.Common.Communication.Utility;
    using System.Text;

    /// <summary>
    /// Implementation of RCMP message which gets the TANAPA security number from the radio.
    /// </summary>
    public class RcmpTanapaNumber : RcmpBaseMessage
    {
        string m_TanapaNumber;
        readonly byte m_Operation;
        readonly byte m_Type;

        /// <summary>
        /// Gets the value for Tanapa Number
        /// </summary>
        public string TanapaNumber
        {
            get
            {
                return m_TanapaNumber;
            }
        }

        /// <summary>
        /// CTor
        /// </summary>
        public RcmpTanapaNumber()
        {
            Opcode = 0x001F;
            m_Operation = 0x00;
            m_Type = 0x00;
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // Operation and type are both zero, the only request this class sends.
            return ConstructBytes(buffer, offset,
                Opcode, m_Operation, m_Type);
        }


        /// <summary>
        /// Decode reply RCMP message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));

            // On a non-zero result TanapaNumber stays null.
            if ((byte)ReplyResult == (byte)0)
            {
                object[] paramList = new object[1];
                // The array is sized from length, so its size matches the reply itself
                // and not the buffer the caller supplies.
                paramList[0] = new byte[(length - RcmpBasicReplyHeaderSize)];

                DecodeBytes(replyBuffer, offset + RcmpBasicReplyHeaderSize,
                    length - RcmpBasicReplyHeaderSize, paramList);

                byte[] respBuffer = (byte[])paramList[0];

                // data field length will be fixed. TANAPA number only has a length 
                // of 10. No need to have a data field length

                m_TanapaNumber = System.Text.Encoding.ASCII.GetString(respBuffer, 0, respBuffer.Length);
            }
        }
    }
}
