using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Erases the range set before; the radio may take up to three times the default timeout.
    /// Opcode 0x17.
    /// </summary>
    public class SBEPEraseFlash : SbepMessage
    {
        public SBEPEraseFlash(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override int ReplyTimeout
        {
            get { return base.ReplyTimeout * 3; }
        }

        protected override byte Opcode
        {
            get { return 0x17; }
        }
    }
}
