namespace Pritatro.Common.Communication.Rcmp
{
    using System;

    /// <summary>
    /// Requests the radio key. The command has no parameters beyond the opcode.
    /// </summary>
    public class RcmpReadRadioKey : RcmpBaseMessage
    {
        private byte[] m_RadioKey;

        /// <summary>
        /// This gets the Radio Key.
        /// Ensure that the “IsSuccessful” method of the RcmpMessage class is called before accessing this
        /// </summary>
        public byte[] RadioKey
        {
            get { return m_RadioKey; }
        }

        /// <summary>
        /// Zeroes the key bytes in place before dropping the reference, so the key array that was
        /// handed out through RadioKey is wiped too.
        /// </summary>
        void ClearKey()
        {
            if (m_RadioKey != null)
            {
                for (int i = 0; i < m_RadioKey.Length; i++)
                {
                    m_RadioKey[i] = 0;
                }
            }
            m_RadioKey = null;
        }
    
        public RcmpReadRadioKey()
        {
            // This command's reply is checked against the fatal reply flag below, not the usual
            // reply flag.
            Opcode = (ushort)RcmpOpcode.OP_READ_RADIO_KEY;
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
            return RcmpCommon.ConstructBytes(buffer, offset,
                Opcode
            );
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
            // fatal error
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpFatalReplyOpcodeFlag));
            // The key is decoded only on success. On failure RadioKey keeps its previous value,
            // which is null on a fresh instance.
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The 32-byte array is the decode template for the key field.
                object[] results = new object[] { new byte[32] };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, 
                                    results );
                // The property hands out this same array with no copy, so callers share it with
                // ClearKey.
                m_RadioKey = (byte[])results[0];
            }
        }
    }
}
