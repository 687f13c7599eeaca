/*
 * Sends AT+MMODE? through the AtMessage base and maps the integer after "+MMODE" to a DeviceMode
 * by indexing the Modes table. DevMode stays INVALID until a reply parses, and a rejected reply
 * leaves it as it was.
 */
using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage.PritatroProtectedBoot.DeviceInformation
{
    /// <summary>
    /// Reads the radio's mode: AT+MMODE?, answered by "+MMODE: n" with n 0 normal, 1 programming,
    /// 2 TB, 3 mass storage, 4 over-the-air programming, 5 trusted authentication.
    /// </summary>
    public class ATGetDeviceMode : AtMessage
    {
        /// <summary>
        /// Order matters because the reply number is the index: 0 gives NormalMode and 5 gives
        /// TrustedAuthMode, and inserting an entry shifts every later mapping.
        /// </summary>
        private static readonly DeviceMode[] Modes =
        {
            DeviceMode.NormalMode,
            DeviceMode.ProgrammingMode,
            DeviceMode.TbMode,
            DeviceMode.MassStorageMode,
            DeviceMode.OTAProgMode,
            DeviceMode.TrustedAuthMode
        };

        public ATGetDeviceMode(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public DeviceMode DevMode { get; private set; } = DeviceMode.INVALID;

        protected override string Command
        {
            get { return "AT+MMODE?"; }
        }

        protected override bool ParseReply(List<string> lines)
        {
            int mode;
            // TryParse fails on null or non-numeric text, and the range check rejects numbers
            // outside the table, such as 6 or -1, before it is indexed.
            if (!int.TryParse(ValueOf(lines, "+MMODE"), out mode) || mode < 0 || mode >= Modes.Length)
            {
                return false;
            }
            DevMode = Modes[mode];
            return true;
        }
    }
}
