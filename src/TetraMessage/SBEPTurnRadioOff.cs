using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Turns the radio off; it may go before it answers. Opcode 0x31.
    /// </summary>
    public class SBEPTurnRadioOff : SbepMessage
    {
        public SBEPTurnRadioOff(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override byte Opcode
        {
            get { return 0x31; }
        }
    }
}
