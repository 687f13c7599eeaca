/*
 * Sends AT+CBC through the AtMessage base and, once the base hands over the reply lines, reads the
 * two comma-separated numbers after "+CBC" into BCS and BCL. A rejected reply leaves both
 * properties unchanged.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot.DeviceInformation
{
    /// <summary>
    /// Reads the battery: AT+CBC, answered by "+CBC: bcs,bcl" (charge state and level in percent).
    /// </summary>
    public class ATGetBatteryStatus : AtMessage
    {
        public ATGetBatteryStatus(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public int BCS { get; private set; }

        public int BCL { get; private set; }

        protected override string Command
        {
            get { return "AT+CBC"; }
        }

        protected override bool ParseReply(List<string> lines)
        {
            string value = ValueOf(lines, "+CBC");
            // A null value becomes an empty array, so the length check below rejects it instead of
            // throwing.
            string[] parts = value == null ? new string[0] : value.Split(',');
            int bcs;
            int bcl;
            // Exactly two integer fields are needed: "1,80" gives BCS 1 and BCL 80, while "1,80,3"
            // or "1,x" fails.
            if (parts.Length != 2 || !int.TryParse(parts[0], out bcs) || !int.TryParse(parts[1], out bcl))
            {
                return false;
            }
            // Both properties are set only after both numbers parse, so a failed reply never
            // updates one and leaves the other stale.
            BCS = bcs;
            BCL = bcl;
            return true;
        }
    }
}
