/*
 * Sends AT+MINFO? through the AtMessage base and splits the "+MINFO" value on commas into a new
 * RadioManuInfo. RadioInfo stays null until a reply parses, and a rejected reply leaves the
 * earlier value in place.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot.DeviceInformation
{
    /// <summary>
    /// Reads the radio's manufacturer information: AT+MINFO?, answered by
    /// "+MINFO: manufacturer,model,software version,CPU ID,TEI".
    /// </summary>
    public class ATGetRadioInfo : AtMessage
    {
        public ATGetRadioInfo(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public RadioManuInfo RadioInfo { get; private set; }

        protected override string Command
        {
            get { return "AT+MINFO?"; }
        }

        protected override bool ParseReply(List<string> lines)
        {
            string value = ValueOf(lines, "+MINFO");
            // A null value becomes an empty array, so the count check rejects it.
            string[] parts = value == null ? new string[0] : value.Split(',');
            // Exactly five fields are required, so a field that itself holds a comma yields six
            // and fails the reply.
            if (parts.Length != 5)
            {
                return false;
            }
            // Each field is trimmed, so "A, B" stores "B" without its leading space, and empty
            // fields are kept as empty strings.
            RadioInfo = new RadioManuInfo
            {
                manufacturer = parts[0].Trim(),
                model = parts[1].Trim(),
                swVer = parts[2].Trim(),
                cpuID = parts[3].Trim(),
                TEI = parts[4].Trim()
            };
            return true;
        }
    }
}
