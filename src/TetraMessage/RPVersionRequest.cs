using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Asks an RP radio for its versions. The reply data: protocol version, terminal type, then for
    /// the portable, the control head and the transceiver each a codeplug-changed flag (one byte)
    /// and a firmware version (two bytes), then the number of flash packets (one byte) and the
    /// flash packet data. Message ID 0x03.
    /// </summary>
    public class RPVersionRequest : RpMessage
    {
        private const int FixedSize = 12;

        public RPVersionRequest(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public RPProtocolVersion ProtocolVersion { get; private set; }

        public RPTerminalType TerminalType { get; private set; }

        public bool PortableCPChanged { get; private set; }

        public ushort PortableFwVersion { get; private set; }

        public bool MobileControlHeadCPChanged { get; private set; }

        public ushort MobileControlHeadFwVersion { get; private set; }

        public bool MobileTransCPChanged { get; private set; }

        public ushort MobileTransFwVersion { get; private set; }

        public int FlashPacketNumber { get; private set; }

        /// <summary>
        /// The flash packet data; null when the reply holds none.
        /// </summary>
        public byte[] FlashPacket { get; private set; }

        protected override byte MessageId
        {
            get { return 0x03; }
        }

        protected override bool ParseReply(byte[] data)
        {
            if (data.Length < FixedSize)
            {
                return false;
            }
            ProtocolVersion = (RPProtocolVersion)data[0];
            TerminalType = (RPTerminalType)data[1];
            PortableCPChanged = data[2] != 0;
            PortableFwVersion = (ushort)(data[3] << 8 | data[4]);
            MobileControlHeadCPChanged = data[5] != 0;
            MobileControlHeadFwVersion = (ushort)(data[6] << 8 | data[7]);
            MobileTransCPChanged = data[8] != 0;
            MobileTransFwVersion = (ushort)(data[9] << 8 | data[10]);
            FlashPacketNumber = data[11];
            if (data.Length > FixedSize)
            {
                FlashPacket = new byte[data.Length - FixedSize];
                Array.Copy(data, FixedSize, FlashPacket, 0, FlashPacket.Length);
            }
            return true;
        }
    }
}
