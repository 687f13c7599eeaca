using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Clears the radio's corrupt-software flag. Opcode 0x23.
    /// </summary>
    public class SBEPCleanCorruptFlag : SbepMessage
    {
        public SBEPCleanCorruptFlag(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override byte Opcode
        {
            get { return 0x23; }
        }
    }
}
