using System;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Starts the transmit test using the chosen microphone source.
    /// </summary>
    public class RcmpTransmit : RcmpBaseMessage
    {
        private readonly byte m_MicSelection;

        public RcmpTransmit(byte microphoneSelection)
        {
            Opcode = (ushort)RcmpOpcode.OP_TX;
            m_MicSelection = microphoneSelection;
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
            // The command is the opcode followed by the microphone selection byte only.
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_MicSelection);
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
            // no data is sent in the reply.
        }
    }
}
