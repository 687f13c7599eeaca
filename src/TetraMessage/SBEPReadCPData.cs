/*
 * Sends opcode 0x19 with the requested byte count as a two-byte payload through the SbepMessage
 * base, and accepts a reply only when it carries exactly that many bytes.
 */
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads bytes of the codeplug block selected before (size, two bytes). Opcode 0x19.
    /// </summary>
    public class SBEPReadCPData : SbepMessage
    {
        private readonly ushort _size;

        public SBEPReadCPData(ICommunicationPipe pipe, ushort size)
            : base(pipe)
        {
            _size = size;
        }

        public byte[] Data { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x19; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[2];
            WriteUInt16(payload, 0, _size);
            return payload;
        }

        protected override bool ParseReply(byte[] payload)
        {
            // A short or long reply fails: asking for 256 bytes and getting 200 leaves Data as it
            // was.
            if (payload.Length != _size)
            {
                return false;
            }
            Data = payload;
            return true;
        }
    }
}
