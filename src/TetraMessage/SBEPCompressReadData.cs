using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Switches FastLZ compression of read data on or off (one byte, 1 on). Opcode 0x11.
    /// </summary>
    public class SBEPCompressReadData : SbepMessage
    {
        private readonly bool _compress;

        public SBEPCompressReadData(ICommunicationPipe pipe, bool compress)
            : base(pipe)
        {
            _compress = compress;
        }

        protected override byte Opcode
        {
            get { return 0x11; }
        }

        protected override byte[] BuildPayload()
        {
            return new byte[] { (byte)(_compress ? 1 : 0) };
        }
    }
}
