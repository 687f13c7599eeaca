/*
 * Supplies only the command text; AtMessage.ExecuteMessage sends it, and because ParseReply is not
 * overridden, any lines before OK are accepted and OperationResult alone tells the outcome.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Sets the radio's RP state: AT+MRPSTATE=&lt;n&gt; (n the RPDeivceState number).
    /// </summary>
    public class ATSetRPState : AtMessage
    {
        private readonly RPDeivceState _state;

        public ATSetRPState(ICommunicationPipe pipe, RPDeivceState state)
            : base(pipe)
        {
            _state = state;
        }

        protected override string Command
        {
            // The enum's numeric value goes out in decimal, so a state numbered 2 gives
            // "AT+MRPSTATE=2".
            get { return "AT+MRPSTATE=" + (int)_state; }
        }
    }
}
