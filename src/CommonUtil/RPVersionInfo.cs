using System;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// A Tetra radio's answer to the RP version request: the result, the RP protocol version, the
    /// terminal type and, for the portable and for the control head and transceiver of a mobile,
    /// the firmware version and whether the codeplug changed, plus the flash packet data. The
    /// sequence managers return it binary-serialized.
    /// </summary>
    [Serializable]
    public class RPVersionInfo
    {
        /// <summary>
        /// The result of the request; the other members are filled only when it succeeded.
        /// </summary>
        public CommRC OperationResult { get; set; }

        public RPProtocolVersion ProtocolVersion { get; set; }

        public RPTerminalType TerminalType { get; set; }

        public bool PortableCPChanged { get; set; }

        public ushort PortableFwVersion { get; set; }

        public bool MobileControlHeadCPChanged { get; set; }

        public ushort MobileControlHeadFwVersion { get; set; }

        public bool MobileTransCPChanged { get; set; }

        public ushort MobileTransFwVersion { get; set; }

        public int FlashPacketNumber { get; set; }

        /// <summary>
        /// A copy of the flash packet data of the reply; null when the reply held none.
        /// </summary>
        public byte[] FlashPacket { get; set; }
    }
}
