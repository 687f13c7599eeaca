namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// Opens a remote-programming login on the peer (opcode 0x0470): the mode byte tells whether
    /// the peer is already in remote-programming mode.
    /// </summary>
    public class RPAuthenticationRequest : RcmpBaseMessage
    {
        private readonly bool isInRPMode;

        public RPAuthenticationRequest(bool isInRPMode)
        {
            Opcode = 0x0470;
            this.isInRPMode = isInRPMode;
        }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return ConstructBytes(buffer, offset, Opcode, isInRPMode ? (byte)1 : (byte)0);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));
        }
    }
}
