namespace Pritatro.Common.Communication.CompressionWrapper
{
    /// <summary>
    /// FastLZ compression of the data blocks a Tetra radio reads and writes compressed.
    /// </summary>
    public static class FastLZWrapper
    {
        /// <summary>
        /// Compresses input into output; length gives the number of input bytes to take and comes
        /// back as the compressed length.
        /// </summary>
        public static void DataCompress(byte[] input, byte[] output, ref uint length)
        {
            global::Compression.CompressionWrapper.DataCompressFastLZ(input, length, output, ref length);
        }

        /// <summary>
        /// Decompresses input into output; length comes back as the decompressed length.
        /// </summary>
        public static void DataDecompress(byte[] input, byte[] output, ref uint length)
        {
            global::Compression.CompressionWrapper.DataDecompressFastLZ(input, output, ref length);
        }
    }
}
