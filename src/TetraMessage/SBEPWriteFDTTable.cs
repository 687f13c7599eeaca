using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Writes one 64-byte record of the flash descriptor table; the radio replaces the record with
    /// the same section ID, or adds it. Opcode 0x21.
    /// </summary>
    public class SBEPWriteFDTTable : SbepMessage
    {
        public SBEPWriteFDTTable(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public byte[] FDTTableData { get; set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x21; }
        }

        protected override byte[] BuildPayload()
        {
            return FDTTableData;
        }
    }
}
