using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the radio's hardware configuration sections (type, length, value, ending in two zero
    /// bytes), at most the given number of bytes. Opcode 0x07.
    /// </summary>
    public class SBEPReadHwConfig : SbepMessage
    {
        private readonly ushort _maxLength;

        public SBEPReadHwConfig(ICommunicationPipe pipe, ushort maxLength)
            : base(pipe)
        {
            _maxLength = maxLength;
        }

        public byte[] Data { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x07; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[2];
            WriteUInt16(payload, 0, _maxLength);
            return payload;
        }

        protected override bool ParseReply(byte[] payload)
        {
            if (payload.Length > _maxLength)
            {
                return false;
            }
            Data = payload;
            return true;
        }
    }
}
