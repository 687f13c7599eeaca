using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Marks the radio's software as corrupt, so it stays in its boot loader. Opcode 0x22.
    /// </summary>
    public class SBEPSetCorruptFlag : SbepMessage
    {
        public SBEPSetCorruptFlag(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override byte Opcode
        {
            get { return 0x22; }
        }
    }
}
