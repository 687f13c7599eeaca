using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// MCS/Service Tool customized RCMP messages.
    /// 
    /// These messages are processed and sent by the RCMP BGP App.  
    /// The command source of these messages is always MCS/Service Tool.
    /// </summary>
    #pragma warning disable 612
    public class CustomRcmpMessage : RcmpBaseMessage
    #pragma warning restore 612
    {
        /// <summary>
        /// Holds a command that the caller has already encoded. It is sent byte for byte with no
        /// opcode added.
        /// </summary>
        private byte[] m_CommandBuffer;
        private byte[] m_ReplyBuffer;

        /// <summary>
        /// The array is kept by reference, so changes the caller makes before sending are included
        /// in the command.
        /// </summary>
        public CustomRcmpMessage(byte[] messageBuffer)
        {
            m_CommandBuffer = messageBuffer;
        }

        private byte[] CommandBuffer
        {
            get { return m_CommandBuffer; }
            set { m_CommandBuffer = value; }
        }

        public byte[] ReplyBuffer
        {
            get 
            {
                return m_ReplyBuffer;
            }
        }

        /// <summary>
        /// This private static member hides the inherited ReplyResult only inside this class.
        /// Callers that go through the base type still see the base property, which this class
        /// never sets.
        /// </summary>
        private static RcmpReplyResult ReplyResult
        {
            get
            {
                throw new NotSupportedException("CustomRcmpMessage does not parse the reply.");
            }
        }

        /// <summary>
        /// Encodes the given input parameters into a buffer that is ready to be sent over the air to the radio.
        /// Each RCMP message usually defines its own custom encoding that is defined in the R2000 specifcation. 
        /// 
        /// Implements the method for copying custom message buffer.
        /// </summary>
        /// <param name="buffer">A byte buffer, where the RCMP Message Command needs to be built.</param>
        /// <param name="offset">An offset in the byte buffer from which the RCMP commmand needs to be built.</param>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // The whole command is copied, so the target buffer must have room from the offset to
            // the end of the command, or Array.Copy throws. The returned length is the command
            // length.
            Array.Copy(m_CommandBuffer, 0, buffer, offset, m_CommandBuffer.Length);
            return m_CommandBuffer.Length;
        }

        /// <summary>
        /// Decodes the reply message that is read from the radio into its corresponding components as defined in the 
        /// R2000 specification. After successfully decoding the reply, you should be able to set the ReplyResult to
        /// indicate if the RCMP reply from the R2000 Radio is correct or if the radio has rejected the Reply for some 
        /// reason. Please refer to the RcmpReplyResult enumeration for valid replies
        /// 
        /// Implements the method for copying the received reply buffer.
        /// </summary>
        /// <param name="replyBuffer">A buffer that contains the reply received from a Radio</param>
        /// <param name="offset">An offset from which the Reply should be decoded</param>
        /// <param name="length">The length of the bytes to be decoded in the Reply Buffer./param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The raw reply, header included, is copied with no header check. Interpreting it is
            // left to the caller.
            m_ReplyBuffer = new byte[length];
            Array.Copy(replyBuffer, offset, m_ReplyBuffer, 0, length);
        }
    }
}
