using System;
using System.IO;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.CompressionWrapper
{
    /// <summary>
    /// LZMA compression of remote-programming data blocks in the LZMA SDK's stand-alone layout: the
    /// five coder property bytes, the uncompressed size (8 bytes, little-endian), then the stream.
    /// </summary>
    public static class LZMAWrapper
    {
        private const int HeaderLength = 13;

        /// <summary>
        /// Compresses input into outbuf with the given dictionary size; outsize holds the room in
        /// outbuf and is set to the compressed length.
        /// </summary>
        public static void DataCompress(byte[] input, byte[] outbuf, ref UInt64 outsize, int dictionarySize)
        {
            SevenZip.Compression.LZMA.Encoder encoder = new SevenZip.Compression.LZMA.Encoder();
            encoder.SetCoderProperties(new[] { SevenZip.CoderPropID.DictionarySize }, new object[] { dictionarySize });
            using (MemoryStream output = new MemoryStream())
            {
                encoder.WriteCoderProperties(output);
                output.Write(BitConverter.GetBytes((long)input.Length), 0, 8);
                using (MemoryStream source = new MemoryStream(input))
                {
                    encoder.Code(source, output, input.Length, -1, null);
                }

                if ((ulong)output.Length > outsize || output.Length > outbuf.Length)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.BufferOverflow);
                }

                output.Position = 0;
                output.Read(outbuf, 0, (int)output.Length);
                outsize = (ulong)output.Length;
            }
        }

        /// <summary>
        /// Decompresses data written by DataCompress; outsize is set to the decompressed length.
        /// </summary>
        public static void DataDecompress(byte[] input, out byte[] output, ref UInt64 outsize)
        {
            if (input == null || input.Length < HeaderLength)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RP_READMEMORY_DATA_INVALID);
            }

            byte[] properties = new byte[5];
            Array.Copy(input, properties, 5);
            long size = BitConverter.ToInt64(input, 5);
            SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
            decoder.SetDecoderProperties(properties);
            using (MemoryStream source = new MemoryStream(input, HeaderLength, input.Length - HeaderLength))
            using (MemoryStream target = new MemoryStream())
            {
                decoder.Code(source, target, source.Length, size, null);
                output = target.ToArray();
            }

            outsize = (ulong)output.Length;
        }
    }
}
