namespace Pritatro.Common.Communication
{
     /// <summary>
      /// Init data to create a data block of MS write broadcast message
      /// This class specify params of a MS write broadcast msg
     /// </summary>
    public class MemoryStreamDataBlock
    {

        /// <summary>
        /// Start address of the memory stream session
        /// </summary>
        private uint StartAddress { get; set; }

        /// <summary>
        /// Size of data block
        /// </summary>
        private uint DataBlockSize { get; set; }

        /// <summary>
        /// Buffer data 
        /// </summary>
        private byte[] Data { get; set; }

        /// <summary>
        /// This matches the packed header of two big-endian uints, 4 + 4 = 8 bytes, ahead of the
        /// data.
        /// </summary>
        public static readonly int DataBlockHdrSize = 8;

        /// <summary>
        /// Construct a data block for MS write broadcast messages
        /// </summary>
        /// <param name="StartAddr">start address for the write memory</param>
        /// <param name="DataBlkSize">size of the data in byte</param>
        /// <param name="data">buffer to hold the data</param>
        public MemoryStreamDataBlock(uint StartAddr, uint DataBlkSize, byte[] data)
        {
            StartAddress = StartAddr;
            DataBlockSize = DataBlkSize;
            Data = data;
        }

        /// <summary>
        /// Encodes a broadcast message that contains data block from PGA
        /// </summary>
        /// <param name="buffer">buffer data for the encoded message</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public int Pack(byte[] buffer, int offset)
        {
            // Returns the number of bytes written, which is 8 plus Data.Length. For example, 256
            // data bytes give 264.
            return RcmpCommon.ConstructBytes(buffer, offset,
                                             StartAddress,
                                             DataBlockSize,
                                             Data);
        }

    }
}
