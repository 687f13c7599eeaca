using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the radio's raw TEI (eight bytes; FetchTEIFromRawData decodes them). Opcode 0x05.
    /// </summary>
    public class SBEPGetTEI : SbepMessage
    {
        public SBEPGetTEI(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public byte[] TEI { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x05; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            TEI = payload;
            return true;
        }
    }
}
