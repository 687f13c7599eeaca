namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// One record of an S-record file: a block of data at an address, or a start-address record
    /// (no data).
    /// </summary>
    public class SrecData
    {
        private readonly byte[] data;

        public SrecData(uint dataLen, uint address, byte[] data, SrecType type)
        {
            DataLen = dataLen;
            Address = address;
            this.data = data;
            Type = type;
        }

        public uint DataLen { get; private set; }

        public uint Address { get; private set; }

        public SrecType Type { get; private set; }

        public byte[] GetData()
        {
            return data;
        }
    }
}
