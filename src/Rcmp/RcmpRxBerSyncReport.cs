using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Requests a bit error rate sync report, optionally for one slot. The raw report bytes are
    /// kept after a successful reply.
    /// </summary>
    public class RcmpRxBerSyncReport : RcmpBaseMessage
    {
        private byte[] m_Report;
        private readonly byte? m_Slot;
                        
        public RcmpRxBerSyncReport(byte? slot)            
        {
            Opcode = (ushort)RcmpOpcode.OP_RX_BER_SYNC;
            m_Slot = slot;
        }
        
        private byte[] Report
        { 
			get{ return m_Report; } 
		} 
        
        private byte? Slot
        { 
			get{ return m_Slot; } 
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
            // A null slot leaves the slot byte out, so the command is the opcode alone.
            if (m_Slot != null)
                return RcmpCommon.ConstructBytes(buffer, offset,
                    Opcode,
                    m_Slot.Value
                );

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
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The range is checked before copying so that a reply that is too short produces a
                // clear exception instead of one from BlockCopy.
                if (replyBuffer.Length >= offset + length)
                {
                    // The report is the whole payload after the basic header. For example, a
                    // 20-byte reply with an 8-byte header would give a 12-byte report.
                    m_Report = new byte[length - RcmpCommon.RcmpBasicReplyHeaderSize];
                    System.Buffer.BlockCopy(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, m_Report, 0, m_Report.Length);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("length", "Incorrect length or offset value (offset + length) > buffer.Length");
                }
            }
        }
    }
}
