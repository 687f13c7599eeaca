using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the radio's flash descriptor table: its 64-byte records back to back. Opcode 0x20.
    /// </summary>
    public class SBEPReadFDTTable : SbepMessage
    {
        public SBEPReadFDTTable(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public byte[] FDTTable { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x20; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            FDTTable = payload;
            return true;
        }
    }
}
