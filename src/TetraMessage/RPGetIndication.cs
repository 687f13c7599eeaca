using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Asks an RP radio for its status indication. The reply data is the terminal state (one
    /// byte: 0 unknown, 1 boot, 2 calibration, 3 data, 4 normal, 5 service, 6 busy) and then the
    /// TEI in ASCII. Message ID 0x01.
    /// </summary>
    public class RPGetIndication : RpMessage
    {
        private static readonly RPTerminalStatus[] States =
        {
            RPTerminalStatus.RP_TERMINAL_UNKNOWN,
            RPTerminalStatus.RP_TERMINAL_BOOT,
            RPTerminalStatus.RP_TERMINAL_CALIB,
            RPTerminalStatus.RP_TERMINAL_DATA,
            RPTerminalStatus.RP_TERMINAL_NORMAL,
            RPTerminalStatus.RP_TERMINAL_SERVICE,
            RPTerminalStatus.RP_TERMINAL_BUSY
        };

        public RPGetIndication(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        /// <summary>
        /// The terminal ID (TEI) the radio reports.
        /// </summary>
        public string IndicationID { get; private set; } = string.Empty;

        public RPTerminalStatus TerminalStatus { get; private set; } = RPTerminalStatus.RP_TERMINAL_UNKNOWN;

        protected override byte MessageId
        {
            get { return 0x01; }
        }

        protected override bool ParseReply(byte[] data)
        {
            if (data.Length < 1 || data[0] >= States.Length)
            {
                return false;
            }
            TerminalStatus = States[data[0]];
            IndicationID = Encoding.ASCII.GetString(data, 1, data.Length - 1).TrimEnd('\0');
            return true;
        }
    }
}
