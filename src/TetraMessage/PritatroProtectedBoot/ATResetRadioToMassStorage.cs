/*
 * Sends the fixed mass-storage reset command; success means only that a final OK came back.
 */
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Resets the radio into mass-storage mode: AT+MRESET=2.
    /// </summary>
    public class ATResetRadioToMassStorage : AtMessage
    {
        public ATResetRadioToMassStorage(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        protected override string Command
        {
            get { return "AT+MRESET=2"; }
        }
    }
}
