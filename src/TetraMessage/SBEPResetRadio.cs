using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Resets the radio into a mode (one byte, RESET_MODE). Opcode 0x30.
    /// </summary>
    public class SBEPResetRadio : SbepMessage
    {
        private readonly byte _mode;

        public SBEPResetRadio(ICommunicationPipe pipe, byte mode)
            : base(pipe)
        {
            _mode = mode;
        }

        protected override byte Opcode
        {
            get { return 0x30; }
        }

        protected override byte[] BuildPayload()
        {
            return new byte[] { _mode };
        }
    }
}
