using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the flash device's vendor ID and device ID (two bytes each). Opcode 0x06.
    /// </summary>
    public class SBEPFlashType : SbepMessage
    {
        public SBEPFlashType(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public uint FlashVID { get; private set; }

        public uint FlashPID { get; private set; }

        protected override byte Opcode
        {
            get { return 0x06; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            if (payload.Length != 4)
            {
                return false;
            }
            FlashVID = ReadUInt16(payload, 0);
            FlashPID = ReadUInt16(payload, 2);
            return true;
        }
    }
}
