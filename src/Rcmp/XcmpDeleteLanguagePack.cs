/*
 * Deletes a language pack by ID. The constructor rejects a null or empty ID and gives the command
 * a longer read timeout. The ID is sent as UCS-2 in a fixed 16-byte field, and the reply is only
 * checked against its header.
 */
using GeneralError;
using System;

namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpDeleteLanguagePack : RcmpBaseMessage
    {
        private readonly string languagePackID;
        private readonly bool bigEndianForPackID;
        
        public XcmpDeleteLanguagePack(string languagePackID, bool bigEndianForPackID = false)
        {
            if (string.IsNullOrEmpty(languagePackID))
            {
                throw new GeneralException(GeneralErrorCode.InavlidPrameterDefaultTo0);
            }

            Opcode = (ushort)RcmpOpcode.XCMP_DELETE_LP;
            this.languagePackID = languagePackID;
            this.bigEndianForPackID = bigEndianForPackID;
            base.ReadTimeout = 50000;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // A zeroed 16-byte field holds at most 8 UCS-2 characters. Shorter IDs are padded with
            // zeros.
            byte[] lPackID = new byte[16];
            Array.Clear(lPackID, 0, lPackID.Length);
            RcmpCommon.ConstructUCS2StringToBytes(this.languagePackID, lPackID, 0, this.bigEndianForPackID);
            // 0x10 is the 16-byte ID size sent before the field. A ushort 0 follows the field.
            return RcmpCommon.ConstructBytes(buffer, offset, (ushort)Opcode, (byte)0x10, lPackID, (ushort)0);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
}
