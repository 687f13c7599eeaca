using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Tells the radio the base hardware ID of its hardware ID record. Opcode 0x03.
    /// </summary>
    public class SBEPSetBaseHwID : SbepMessage
    {
        private readonly ushort _baseHwID;

        public SBEPSetBaseHwID(ICommunicationPipe pipe, ushort baseHwID)
            : base(pipe)
        {
            _baseHwID = baseHwID;
        }

        protected override byte Opcode
        {
            get { return 0x03; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[2];
            WriteUInt16(payload, 0, _baseHwID);
            return payload;
        }
    }
}
