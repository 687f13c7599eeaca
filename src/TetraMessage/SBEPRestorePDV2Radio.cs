using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Restores a PD V2 radio to its target state. Opcode 0x24.
    /// </summary>
    public class SBEPRestorePDV2Radio : SbepMessage
    {
        public SBEPRestorePDV2Radio(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override byte Opcode
        {
            get { return 0x24; }
        }
    }
}
