using System;
using GeneralError;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Sends the radio key to unlock security. An empty key is allowed, but a null key is rejected
    /// at construction.
    /// </summary>
    public class RcmpUnlockSecurity : RcmpBaseMessage
    {
        private readonly byte[] m_radioKey;

        public RcmpUnlockSecurity(byte[] radioKey)
        {
            // Even though we may be sending a zero-length secret, 
            // a null radio key is invalid
            if (radioKey == null)
            {
                throw new GeneralException(GeneralErrorCode.ParameterNull);
            }

            Opcode = (ushort)RcmpOpcode.OP_UNLOCK_SECURITY;
            // The key array is stored by reference with no copy.
            m_radioKey = radioKey;
        }

        private byte[] RadioKey { get { return m_radioKey; } }

        /// <summary>
        /// Encodes the given input parameters into a buffer that is ready to be sent over the air to the radio.
        /// Each RCMP message usually defines its own custom encoding that is defined in the R2000 specifcation. 
        /// </summary>
        /// <param name="buffer">A byte buffer, where the RCMP Message Command needs to be built.</param>
        /// <param name="offset">An offset in the byte buffer from which the RCMP commmand needs to be built.</param>
        /// <returns></returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // This check repeats the constructor's rule, because the field is readonly and can
            // only be set there.
            if (m_radioKey == null) throw new ArgumentException("RadioKey");
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_radioKey);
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
            // This reply is checked against the fatal reply flag, the same as for
            // RcmpReadRadioKey.
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpFatalReplyOpcodeFlag));
        }
    }
}
