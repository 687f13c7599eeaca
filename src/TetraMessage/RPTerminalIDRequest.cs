using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Asks an RP radio for its terminal identity. The reply data (RawData, 45 bytes): the
    /// terminal type (one byte, RPTerminalType), the control head's serial number (bytes 1 to 12,
    /// ASCII), the paired transceiver's CPU ID (bytes 13 to 28) and the control head's die ID
    /// (bytes 29 to 44). Message ID 0x02.
    /// </summary>
    public class RPTerminalIDRequest : RpMessage
    {
        private const int ReplySize = 45;

        public RPTerminalIDRequest(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public RPTerminalType TerminalType { get; private set; }

        public string ControlHeadSN { get; private set; } = string.Empty;

        /// <summary>
        /// The control head's die ID as hex, two digits a byte.
        /// </summary>
        public string ControlHeadDieID { get; private set; } = string.Empty;

        protected override byte MessageId
        {
            get { return 0x02; }
        }

        protected override bool ParseReply(byte[] data)
        {
            if (data.Length < ReplySize)
            {
                return false;
            }
            TerminalType = (RPTerminalType)data[0];
            ControlHeadSN = Encoding.ASCII.GetString(data, 1, 12).TrimEnd('\0', ' ');
            StringBuilder dieId = new StringBuilder();
            for (int i = 29; i < ReplySize; i++)
            {
                dieId.AppendFormat("{0:X2}", data[i]);
            }
            ControlHeadDieID = dieId.ToString();
            return true;
        }
    }
}
