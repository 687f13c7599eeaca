using System;

namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// Switches the radio between programming, clone and related modes. The action byte is one of
    /// the Actions values, cast by the caller.
    /// </summary>
    public class RcmpIshProgramMode : RcmpBaseMessage
    {
        /// <summary>
        /// The numbers are the action codes sent on the wire, so existing values must not be
        /// renumbered.
        /// </summary>
        public enum Actions:int
        {
            EnterProgramMode = 0,
            ExitWithRadioReset = 1,
            EnterCloneMode = 2,
            ExitWithoutRadioReset = 3,
            EnterOtapWriteMode = 4,
            EnterOtapReadMode = 5,
            ExitOtapModeWithChecksum = 6,
			EnterRemoteProgrammingMode = 7
        }

        private readonly byte m_Action;
        private readonly byte[] m_OptionalData;
        private byte Action
        {
            get
            {
                return m_Action;
            }
        }

        public RcmpIshProgramMode(byte action)
        {
            Opcode = (ushort)RcmpOpcode.OP_ISH_MODE;
            m_Action = action;
        }
        
        /// <summary>
        /// Optional data is appended after the action byte. A null or empty array sends the action
        /// alone.
        /// </summary>
        public RcmpIshProgramMode(byte action, byte[] optionalData)
            : this(action)
        {
            m_OptionalData = optionalData;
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
            if (m_OptionalData != null && m_OptionalData.Length > 0)
            {
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Action, m_OptionalData);
            }
            else
            {
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_Action);
            }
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
            // Only the header result is kept. Any payload in the reply is ignored.
            this.ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));
        }
    }
}
