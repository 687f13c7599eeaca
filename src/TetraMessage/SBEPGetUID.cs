using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the radio's unique (CPU) ID, as many bytes as the radio holds. Opcode 0x04.
    /// </summary>
    public class SBEPGetUID : SbepMessage
    {
        public SBEPGetUID(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public byte[] UID { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x04; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            UID = payload;
            return true;
        }
    }
}
