/*
 * Sends opcode 0x08 through the SbepMessage base and keeps the reply payload in Data without
 * checking its length or content.
 */
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Reads the radio's hardware platform information block. Opcode 0x08.
    /// </summary>
    public class SBEPGetPlatformInfo : SbepMessage
    {
        public SBEPGetPlatformInfo(ICommunicationPipe pipe)
            : base(pipe)
        {
        }

        public byte[] Data { get; private set; } = new byte[0];

        protected override byte Opcode
        {
            get { return 0x08; }
        }

        protected override bool ParseReply(byte[] payload)
        {
            // The payload array itself is stored, not a copy, and Data holds an empty array only
            // until a reply arrives.
            Data = payload;
            return true;
        }
    }
}
