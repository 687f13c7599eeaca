using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Requests the radio's unique ID, a 16-byte value according to the decoder's length check.
    /// </summary>
    public class RcmpReadUUID : RcmpBaseMessage
    {
        private byte[] m_UUID;

        /// <summary>
        /// This gets UUID. Use the “IsSuccessful” method before reading this.
        /// </summary>
        public byte[] UUID
        {
            get
            {
                // A fresh copy is returned on each read, so callers cannot change the stored ID.
                // The value is null until a valid reply has been decoded.
                if (m_UUID != null)
                {
                    byte[] uuid = new byte[m_UUID.Length];
                    System.Buffer.BlockCopy(m_UUID, 0, uuid, 0, m_UUID.Length);

                    return uuid;
                }
                return null;
            }    //Limit the UUID to read only and return an independent copy.
        }

        public RcmpReadUUID()
        {
            this.Opcode = (ushort)RcmpOpcode.OP_READ_UNIQ_ID;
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
            return RcmpCommon.ConstructBytes(buffer, offset, Opcode);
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
            // The ID is accepted only when the payload is exactly 16 bytes. A successful reply of
            // any other length leaves UUID unchanged.
            if ((this.ReplyResult == RcmpReplyResult.Success) &&
                (length == RcmpCommon.RcmpBasicReplyHeaderSize + 16)
            )
            {
                object[] results = new object[] { new byte[16] };
                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize,
                    results
                );

                m_UUID = (byte[])results[0];
            }
        }
    }
}
