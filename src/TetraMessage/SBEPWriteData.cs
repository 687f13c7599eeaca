using System;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TetraMessage
{
    /// <summary>
    /// Writes bytes to the selected memory at an address (four bytes, then the data). A write of no
    /// bytes marks the end of the written data. Opcode 0x15.
    /// </summary>
    public class SBEPWriteData : SbepMessage
    {
        private readonly uint _address;
        private readonly byte[] _data;

        public SBEPWriteData(ICommunicationPipe pipe, uint address, byte[] data)
            : base(pipe)
        {
            _address = address;
            _data = data;
        }

        protected override byte Opcode
        {
            get { return 0x15; }
        }

        protected override byte[] BuildPayload()
        {
            byte[] payload = new byte[4 + _data.Length];
            WriteUInt32(payload, 0, _address);
            Array.Copy(_data, 0, payload, 4, _data.Length);
            return payload;
        }
    }
}
