using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Sets how many bytes each following read returns (two bytes). Opcode 0x13.
    /// </summary>
    public class SBEPSetReadDataSize : SbepMessage
    {
        private readonly ushort _size;

        public SBEPSetReadDataSize(ICommunicationPipe pipe, ushort size)
            : base(pipe)
        {
            _size = size;
        }

        protected override byte Opcode
        {
            get { return 0x13; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[2];
            WriteUInt16(payload, 0, _size);
            return payload;
        }
    }
}
