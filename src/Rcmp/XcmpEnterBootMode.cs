/*
 * Asks the radio to enter boot mode. The request is the opcode alone, and the reply is only
 * checked against the expected reply opcode.
 */
namespace Pritatro.Common.Communication.Rcmp
{
    public class XcmpEnterBootMode : RcmpBaseMessage
    {
        public XcmpEnterBootMode()
        {
            Opcode = (ushort)RcmpOpcode.ENTER_BOOT_MODE;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)        
        {
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));            
        }
    }
}
