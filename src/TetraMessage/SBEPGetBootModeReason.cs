using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads why the radio booted into its current mode (one byte). Opcode 0x09.
    /// </summary>
    public class SBEPGetBootModeReason : SbepMessage
    {
        public SBEPGetBootModeReason(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public byte BootReason { get; private set; }

        protected override byte Opcode
        {
            get { return 0x09; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            if (payload.Length != 1)
            {
                return false;
            }
            BootReason = payload[0];
            return true;
        }
    }
}
