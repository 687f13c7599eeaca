using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Selects the codeplug block (its two-letter ID) and the offset in it that the next codeplug
    /// data read starts at: offset (four bytes), then the ID's two characters. Opcode 0x18.
    /// </summary>
    public class SBEPSetReadCPDataParam : SbepMessage
    {
        private readonly uint _offset;
        private readonly string _blockID;

        public SBEPSetReadCPDataParam(ICommunicationPipe pipe, uint offset, string blockID)
            : base(pipe)
        {
            _offset = offset;
            _blockID = blockID;
        }

        protected override byte Opcode
        {
            get { return 0x18; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[6];
            WriteUInt32(payload, 0, _offset);
            payload[4] = (byte)_blockID[0];
            payload[5] = (byte)_blockID[1];
            return payload;
        }
    }
}
