using System.Text;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// The remote-programming login (opcode 0x0471): the mode byte, then the user name and the
    /// password, each as a length byte and ASCII text. PASS is set when the peer accepts them.
    /// </summary>
    public class RPAuthenticationMessage : RcmpBaseMessage
    {
        private readonly byte[] userName;
        private readonly byte[] password;
        private readonly bool isInRPMode;

        public RPAuthenticationMessage(string userName, string password, bool isInRPMode)
        {
            Opcode = 0x0471;
            this.userName = Encoding.ASCII.GetBytes(userName ?? string.Empty);
            this.password = Encoding.ASCII.GetBytes(password ?? string.Empty);
            this.isInRPMode = isInRPMode;
        }

        public bool PASS { get; private set; }

        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            return ConstructBytes(buffer, offset, Opcode, isInRPMode ? (byte)1 : (byte)0,
                (byte)userName.Length, userName, (byte)password.Length, password);
        }

        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpReplyOpcodeFlag));
            PASS = ReplyResult == RcmpReplyResult.Success;
        }
    }
}
