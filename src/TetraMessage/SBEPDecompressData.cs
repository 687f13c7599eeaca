using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Tells the radio whether the data written next is FastLZ compressed (one byte, 1 yes). Opcode
    /// 0x12.
    /// </summary>
    public class SBEPDecompressData : SbepMessage
    {
        private readonly bool _compressed;

        public SBEPDecompressData(ICommunicationPipe pipe, bool compressed)
            : base(pipe)
        {
            _compressed = compressed;
        }

        protected override byte Opcode
        {
            get { return 0x12; }
        }

        protected override byte[] BuildPayload()
        {
            return new byte[] { (byte)(_compressed ? 1 : 0) };
        }
    }
}
