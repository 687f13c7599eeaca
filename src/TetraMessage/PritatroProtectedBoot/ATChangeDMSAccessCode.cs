/*
 * Sends a single AtMessage that replaces the radio's DMS access code; only the final result is
 * checked, and no reply lines are parsed.
 */
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Replaces the radio's DMS access code: AT+MDMSCODE="old code","new code".
    /// </summary>
    public class ATChangeDMSAccessCode : AtMessage
    {
        private readonly string _accessCode;
        private readonly string _defaultAccessCode;

        public ATChangeDMSAccessCode(ICommunicationPipe pipe, string accessCode, string defaultAccessCode)
            : base(pipe)
        {
            _accessCode = accessCode;
            _defaultAccessCode = defaultAccessCode;
        }

        protected override string Command
        {
            // The current code goes first and the new one second, each in quotes with nothing
            // escaped; e.g. codes 0000 and 1234 give AT+MDMSCODE="0000","1234".
            get { return "AT+MDMSCODE=\"" + _defaultAccessCode + "\",\"" + _accessCode + "\""; }
        }
    }
}
