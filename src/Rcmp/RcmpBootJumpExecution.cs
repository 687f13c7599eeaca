using Pritatro.Common.Communication.Utility;
namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Implementation of RCMP message that transfers to firmware.
    /// </summary>
    public class RcmpBootJumpExecution : RcmpBaseMessage
    {
        private readonly uint address;


        /// <summary>
        /// CTor.
        /// </summary>
        public RcmpBootJumpExecution(uint address)
        {
            Opcode = 0x0204;
            this.address = address;
        }


        /// <summary>
        /// Builds Command Message.
        /// </summary>
        /// <param name="buffer">Buffer to fill with command message data.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <returns>Message length.</returns>
        public override int BuildCommandMessage(byte [] buffer, int offset)
        {
            // The request carries only the opcode and the four-byte jump address.
            return ConstructBytes(buffer, offset, Opcode, address);
        }


        /// <summary>
        /// Decodes reply message.
        /// </summary>
        /// <param name="replyBuffer">Buffer with reply message.</param>
        /// <param name="offset">Zero based offset in the buffer.</param>
        /// <param name="length">Length of reply message.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // Only the result is decoded; the reply has no payload.
            ReplyResult = CheckReplyHeader(replyBuffer, offset,
                (ushort)(Opcode | RcmpReplyOpcodeFlag));
        }
    }
}
