/*
 * Sends opcode 0x02 through the SbepMessage base and decodes the two-byte reply payload into HwID
 * with ReadUInt16.
 */
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the radio's hardware ID (two bytes). Opcode 0x02.
    /// </summary>
    public class SBEPGetHwID : SbepMessage
    {
        public SBEPGetHwID(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public ushort HwID { get; private set; }

        protected override byte Opcode
        {
            get { return 0x02; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            // Any other length, including an empty payload, fails the reply and leaves HwID
            // unchanged.
            if (payload.Length != 2)
            {
                return false;
            }
            HwID = ReadUInt16(payload, 0);
            return true;
        }
    }
}
