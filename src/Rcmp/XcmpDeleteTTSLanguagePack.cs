using Pritatro.Common.Communication.Utility;
using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Implementation of RCMP Delete Text To Speech Language Pack message.
    /// </summary>
    public class XcmpDeleteTTSLanguagePack : RcmpBaseMessage
    {
        private readonly string languagePackID = null;
        private readonly bool bigEndianForPackID = false;

        /// <summary>
        /// Create RCMP Delete Text To Speech Language Pack
        /// </summary>
        public XcmpDeleteTTSLanguagePack(string languagePackID, bool bigEndianForPackID = false)
        {
            // A null id is sent as an all-zero field.
            if (null == languagePackID)
            {
                languagePackID = String.Empty;
            }
            Opcode = 0x002B;

            this.languagePackID = languagePackID;
            this.bigEndianForPackID = bigEndianForPackID;
        }

        /// <summary>
        /// Builds Command Message
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The id field is fixed at 16 bytes, which is 8 UCS-2 characters; a shorter id is
            // zero-padded.
            byte[] languagePackIDValue = new byte[16];
            System.Array.Clear(languagePackIDValue, 0, languagePackIDValue.Length);

            RcmpCommon.ConstructUCS2StringToBytes(languagePackID, languagePackIDValue, 0, bigEndianForPackID);
            // A fixed 0x30 byte precedes the id and a zero ushort follows it.
            return ConstructBytes(buffer, offset, Opcode, ((byte)(0x30)), languagePackIDValue, ((ushort)(0x0000)));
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
        }
    }
}
