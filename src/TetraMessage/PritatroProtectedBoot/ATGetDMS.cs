/*
 * Sends AT+MDMS with the access code and keeps the value of the +MDMS reply line in DMSData, which
 * stays empty unless the reply parses.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot
{
    /// <summary>
    /// Reads the radio's DMS data with its access code: AT+MDMS="code", answered by
    /// "+MDMS: data".
    /// </summary>
    public class ATGetDMS : AtMessage
    {
        private readonly string _accessCode;

        public ATGetDMS(ICommunicationPipe pipe, string accessCode)
            : base(pipe)
        {
            _accessCode = accessCode;
        }

        public string DMSData { get; private set; } = string.Empty;

        protected override string Command
        {
            get { return "AT+MDMS=\"" + _accessCode + "\""; }
        }

        protected override bool ParseReply(List<string> lines)
        {
            // Without a +MDMS line before OK, returning false makes ExecuteMessage report
            // AT_PARSE_REPLY_ERROR; e.g. "+MDMS: ABC" gives DMSData "ABC".
            string value = ValueOf(lines, "+MDMS");
            if (value == null)
            {
                return false;
            }
            DMSData = value;
            return true;
        }
    }
}
