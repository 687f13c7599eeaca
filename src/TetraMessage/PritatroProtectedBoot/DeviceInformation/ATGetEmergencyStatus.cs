/*
 * Sends AT+MEMERG? through the AtMessage base and turns the "+MEMERG" value into IsEmergencyMode,
 * accepting only the exact strings "0" and "1".
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot.DeviceInformation
{
    /// <summary>
    /// Reads whether the radio is in emergency: AT+MEMERG?, answered by "+MEMERG: 0" or "1".
    /// </summary>
    public class ATGetEmergencyStatus : AtMessage
    {
        public ATGetEmergencyStatus(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public bool IsEmergencyMode { get; private set; }

        protected override string Command
        {
            get { return "AT+MEMERG?"; }
        }

        protected override bool ParseReply(List<string> lines)
        {
            string value = ValueOf(lines, "+MEMERG");
            // Anything else, including null, "2" or text with surrounding spaces, fails and leaves
            // IsEmergencyMode unchanged.
            if (value != "0" && value != "1")
            {
                return false;
            }
            IsEmergencyMode = value == "1";
            return true;
        }
    }
}
