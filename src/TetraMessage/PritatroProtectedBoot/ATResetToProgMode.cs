using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Resets the radio into programming mode, for RP programming or not: AT+MRESET=1,&lt;rp&gt;
    /// (rp 1 or 0).
    /// </summary>
    public class ATResetToProgMode : AtMessage
    {
        private readonly bool _rpProg;

        public ATResetToProgMode(ICommunicationPipe pipe, bool rpProg)
            : base(pipe)
        {
            _rpProg = rpProg;
        }

        protected override string Command
        {
            get { return "AT+MRESET=1," + (_rpProg ? "1" : "0"); }
        }
    }
}
