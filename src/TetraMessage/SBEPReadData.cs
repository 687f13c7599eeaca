using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads from the selected memory at an address (four bytes) as many bytes as the read size set
    /// before; compressed reads come back shorter. A reply longer than the expected length is
    /// refused. Opcode 0x14.
    /// </summary>
    public class SBEPReadData : SbepMessage
    {
        private readonly uint _address;
        private readonly ushort _length;

        public SBEPReadData(ICommunicationPipe pipe, uint address, ushort length)
            : base(pipe)
        {
            _address = address;
            _length = length;
        }

        public byte[] ReceivedData { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x14; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[4];
            WriteUInt32(payload, 0, _address);
            return payload;
        }

        protected override bool ParseReply(byte[] payload)
        {
            if (payload.Length > _length)
            {
                return false;
            }
            ReceivedData = payload;
            return true;
        }
    }
}
