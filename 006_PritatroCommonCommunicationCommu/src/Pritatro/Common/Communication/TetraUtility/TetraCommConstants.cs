namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Constants of the Tetra serial link: baud rates, timeouts (milliseconds) and the chunk sizes
    /// of one read or write (MAX_SPLIT_WRITE_SIZE &lt; MAX_COMPRESS_WRITE_SIZE &lt; FUK_MAX_DATA_TRANS_SIZE).
    /// </summary>
    public static class TetraCommConstants
    {
        /// <summary>
        /// Baud rate a serial link is opened at.
        /// </summary>
        public const int BAUDRATE_9600 = 9600;

        /// <summary>
        /// Baud rate of SBEP mode, set once the port is open.
        /// </summary>
        public const int BAUD_RATE_SBEP = 115200;

        /// <summary>
        /// Read and write timeout of an opened link.
        /// </summary>
        public const uint DEFAULT_TIMEOUT = 5000;

        /// <summary>
        /// Largest block of one read (SBEP read data carries its size in 16 bits).
        /// </summary>
        public const uint MAX_READ_SIZE = 4096;

        public const uint MAX_WRITE_SIZE = 4096;

        /// <summary>
        /// Chunk of a split write, which gives the radio a break between chunks.
        /// </summary>
        public const uint MAX_SPLIT_WRITE_SIZE = 1024;

        /// <summary>
        /// Chunk of a normal write, and the buffer for one compressed write block.
        /// </summary>
        public const uint MAX_COMPRESS_WRITE_SIZE = 8192;

        /// <summary>
        /// Largest transfer of the radio's USB data endpoint.
        /// </summary>
        public const int FUK_MAX_DATA_TRANS_SIZE = 16384;
    }
}
