using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Sets the flash range the next erase clears: start and end address (end exclusive, four bytes
    /// each). Opcode 0x16.
    /// </summary>
    public class SBEPSetEraseRange : SbepMessage
    {
        private readonly uint _startAddress;
        private readonly uint _endAddress;

        public SBEPSetEraseRange(ICommunicationPipe pipe, uint startAddress, uint endAddress)
            : base(pipe)
        {
            _startAddress = startAddress;
            _endAddress = endAddress;
        }

        protected override byte Opcode
        {
            get { return 0x16; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[8];
            WriteUInt32(payload, 0, _startAddress);
            WriteUInt32(payload, 4, _endAddress);
            return payload;
        }
    }
}
