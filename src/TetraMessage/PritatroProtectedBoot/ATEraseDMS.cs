using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Erases the radio's DMS data with its access code: AT+MDMSERASE="code".
    /// </summary>
    public class ATEraseDMS : AtMessage
    {
        private readonly string _accessCode;

        public ATEraseDMS(ICommunicationPipe pipe, string accessCode)
            : base(pipe)
        {
            _accessCode = accessCode;
        }

        protected override string Command
        {
            get { return "AT+MDMSERASE=\"" + _accessCode + "\""; }
        }
    }
}
