/*
 * Wraps a byte buffer in a fragment container and unwraps it again. Each fragment is a 10-byte
 * header (version, algorithm/level byte, compressed size, uncompressed size) followed by its
 * payload. Compress runs LZMA over the whole input, strips the 13-byte prefix the encoder writes,
 * builds one fragment and appends a CRC32 over it. On the read side, ConvertToCompressFileArray
 * splits a buffer into fragments, and Decompress inflates each one by its algorithm and joins the
 * results. For LZMA, Decompress must rebuild the stripped prefix from the level's property bytes.
 * The encoder settings are static and shared by every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using GeneralError;
using Compression;

namespace Pritatro.Common.Communication.CommonFile
{
    /// <summary>
    /// compress files
    /// </summary>
    class CompressFile
    {
        /// <summary>
        /// Values are stored in the high four bits of each fragment's algorithm byte. Decompress
        /// recovers them by dividing by 16, and Compress writes only LZMA.
        /// </summary>
        private enum CompressAlogorithem : byte
        {
            NoCompression = 0,
            LZMA = 1,
            FastLZ = 2
        }

        /// <summary>
        /// Values go in the low four bits of the same byte. Decompress uses the level only for LZMA
        /// fragments, to pick the five property bytes it hands the decoder, and Compress always
        /// writes Level2.
        /// </summary>
        private enum CompressLevel : byte
        {
            Level0 = 0,
            Level1 = 1,
            Level2 = 2
        }

        private static class CompressFileConstants
        {
            /// <summary>
            /// Compress writes this as the first byte of each fragment; ConvertToCompressFileArray
            /// stores the byte it reads, but nothing in this class checks it.
            /// </summary>
            public const byte HeaderVer = 16;
            public const int HeaderLength = 10; //headVersion (1 byte) + Algorematic(1byte) + compresssize (4bytes) + uncompresssize(4bytes);
            public const int compressSizePos = 2; //+ Algorematic(1byte);
            public const int unCompressSizePos = compressSizePos + 4; //+ compresssize (4bytes);
        }

        /// <summary>
        /// 1 &lt;&lt; 23 is 8,388,608 bytes, passed to the encoder as its dictionary size through
        /// the first entry of properties.
        /// </summary>
        private static int dictionary = 1 << 23;
        /// <summary>
        /// This becomes the EndMarker setting, so the encoder writes no end marker and the decoder
        /// must be given the output length, which Decompress takes from uncompressSize.
        /// </summary>
        private static Boolean eos = false;
        /// <summary>
        /// Paired by position with properties: the ID at index i takes the value at index i, so
        /// both arrays must keep the same order and length.
        /// </summary>
        private static SevenZip.CoderPropID[] propIDs =
        {
             SevenZip.CoderPropID.DictionarySize,
             SevenZip.CoderPropID.PosStateBits,
             SevenZip.CoderPropID.LitContextBits,
             SevenZip.CoderPropID.LitPosBits,
             SevenZip.CoderPropID.Algorithm,
             SevenZip.CoderPropID.NumFastBytes,
             SevenZip.CoderPropID.MatchFinder,
             SevenZip.CoderPropID.EndMarker
        };
        /// <summary>
        /// Read in order as: dictionary size, 2 position-state bits, 3 literal-context bits, 0
        /// literal-position bits, algorithm 2, 128 fast bytes, the bt4 match finder and the
        /// end-marker flag.
        /// </summary>
        private static object[] properties =
        {
            (Int32)dictionary,
            (Int32)2,
            (Int32)3,
            (Int32)0,
            (Int32)2,
            (Int32)128,
            "bt4",
            eos
        };


        #region member variables and properties
        private uint _crc;

        private uint crc
        {
            get { return _crc; }
            set { _crc = value; }
        }
        #endregion

        /// <summary>
        /// convert codeplug  bytes stream to compressFile array
        /// </summary>
        /// <param name="inputBytes">needed convert byte stream</param>
        /// <returns>list after convert</returns>
        public static List<CompressFrangment> ConvertToCompressFileArray(byte[] inputBytes)
        {
            List<CompressFrangment> CompressFrangmentList = new List<CompressFrangment>();

            // Walks the fragments back to back and stops once fewer than five bytes remain, so the
            // four-byte CRC that Compress appends is never parsed as a header. Example: a 10-byte
            // header, a 100-byte payload and a 4-byte CRC make 114 bytes; after the fragment,
            // index is 110, which is not below 110, so the loop ends.
            long index = 0;
            while (index < inputBytes.Length - 4)
            {
                // A partial header before the trailing bytes means the buffer was cut short.
                if (index + CompressFileConstants.HeaderLength > inputBytes.Length)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidFileLength.ToString());
                }
                CompressFrangment singleFrangment = new CompressFrangment();
                singleFrangment.headVersion = inputBytes[index];
                singleFrangment.algorithmAndLevel = inputBytes[index + 1];
                // Sizes are read with BitConverter, so they are in the machine's byte order, which
                // is the same way Compress writes them.
                singleFrangment.compressSize = BitConverter.ToInt32(new byte[]{
                                                          inputBytes[index + 2],
                                                          inputBytes[index + 3],
                                                          inputBytes[index + 4],
                                                          inputBytes[index + 5],
                                                           }, 0);
                singleFrangment.uncompressSize = BitConverter.ToInt32(new byte[]{
                                                          inputBytes[index + 6],
                                                          inputBytes[index + 7],
                                                          inputBytes[index + 8],
                                                          inputBytes[index + 9],
                                                           }, 0);
                // Negative sizes, or a payload longer than the bytes left after this header, are
                // rejected before any array is allocated or copied; uncompressSize is only checked
                // for its sign.
                if (singleFrangment.compressSize < 0 || singleFrangment.uncompressSize < 0
                    || singleFrangment.compressSize > inputBytes.Length - index - CompressFileConstants.HeaderLength)
                {
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidFileLength.ToString());
                }
                singleFrangment.compressData = new Byte[singleFrangment.compressSize];
                Array.Copy(inputBytes, index + 10, singleFrangment.compressData, 0, singleFrangment.compressSize);

                CompressFrangmentList.Add(singleFrangment);

                // Moves to the next fragment header: 10 header bytes plus this payload.
                index += 10 + singleFrangment.compressSize;
            }
            return CompressFrangmentList;
        }

        #region Decompress Methods
        /// <summary>
        /// Inflates every fragment in list order and joins the results, so fragments must be listed
        /// in the order they were produced; an empty list gives an empty array.
        /// </summary>
        public static byte[] Decompress(List<CompressFrangment> cmpList)
        {
            List<byte> decompressedbytes = new List<byte>();
            foreach (CompressFrangment cmpFg in cmpList)
            {
                byte[] input = cmpFg.compressData;
                // Splits the packed byte. For 18 (0x12), the algorithm is 18 / 16 = 1 (LZMA) and
                // the level is 18 % 16 = 2.
                byte alo = (byte)(cmpFg.algorithmAndLevel / 16);
                byte level = (byte)(cmpFg.algorithmAndLevel % 16);
                byte[] output = new Byte[cmpFg.uncompressSize];
                if (alo == (byte)CompressAlogorithem.FastLZ)
                {
                    uint outputLength = 0;
                    // FastLZ reports how many bytes it wrote; any count other than the recorded
                    // uncompressed size is treated as a failed decompression.
                    global::Compression.CompressionWrapper.DataDecompressFastLZ(cmpFg.compressData, output, ref outputLength);
                    if (outputLength != cmpFg.uncompressSize)
                    {
                        throw new GeneralException(GeneralErrorCode.DecompressionFailed, CommonFileErrorReasons.Communication_Compression_FASTLZ_Decompress_Failed.ToString());
                    }
                }
                else if (alo == (byte)CompressAlogorithem.LZMA)
                {
                    SevenZip.Compression.LZMA.Decoder decoder = new SevenZip.Compression.LZMA.Decoder();
   
                    // The decoder takes these property bytes as given, so the block must be the
                    // one the encoder used for this level. Level 1, and any level other than 0 or
                    // 2, uses this default.
                    Byte[] propsProperties = new byte[] { 0x5D, 0x00, 0x00, 0x01, 0x00 };
                    if (level == (byte)0)
                    {
                        propsProperties = new byte[] { 0x5D, 0x00, 0x40, 0x00, 0x00 };
                    }
                    if (level == (byte)2)
                    {
                        propsProperties = new byte[] { 0x5D, 0x00, 0x00, 0x80, 0x00 };
                    }

                    decoder.SetDecoderProperties(propsProperties);
                    // Rebuilds the 13-byte stream prefix that Compress stripped: five property
                    // bytes, the uncompressed size as four bytes, and four zero bytes to fill out
                    // an eight-byte length, followed by the payload.
                    List<byte> propsLength = new List<byte>();
                    propsLength.AddRange(propsProperties);
                    propsLength.AddRange(System.BitConverter.GetBytes(cmpFg.uncompressSize));
                    propsLength.AddRange(new byte[4]);
                    propsLength.AddRange(cmpFg.compressData);

                    using (MemoryStream memoryInStream = new MemoryStream(propsLength.ToArray()))
                    {
                        using (MemoryStream outputStream = new MemoryStream(cmpFg.uncompressSize))
                        {
                            decoder.Train(memoryInStream);
                            // Skips that 13-byte prefix so Code starts on the compressed data,
                            // with the remaining bytes as input length and uncompressSize as
                            // output length.
                            memoryInStream.Position = 13;
                            decoder.Code(memoryInStream, outputStream,
                                (int)memoryInStream.Length - 13, cmpFg.uncompressSize, null);
                            output = outputStream.ToArray();

                        }
                    }
                }
                else if (alo == (byte)CompressAlogorithem.NoCompression)
                {
                    // Uncompressed fragments pass their payload through unchanged, and
                    // uncompressSize is not compared against it.
                    output = cmpFg.compressData;
                }
                else
                {
                    // Any other algorithm value rejects the whole buffer.
                    throw new GeneralException(GeneralErrorCode.DataError, CommonFileErrorReasons.CommonFileInvalidFileLength.ToString());
                }
                input = output;
                decompressedbytes.AddRange(input);
            }
            return decompressedbytes.ToArray();
        }




        #endregion

        #region Compress Methods
        /// <summary>
        /// Compresses the whole input as a single LZMA fragment and returns the header, the payload
        /// and a CRC32 over both, in the layout that ConvertToCompressFileArray and Decompress read
        /// back.
        /// </summary>
        public static byte[] Compress(byte[] inputBytes)
        {
            SevenZip.Compression.LZMA.Encoder coder = new SevenZip.Compression.LZMA.Encoder();

            byte[] outPut = null;
            using (Stream inStream = new MemoryStream(inputBytes))
            {
                using (Stream outStream = new MemoryStream())
                {
                    coder.SetCoderProperties(propIDs, properties);
                    // The encoder's stream starts with its five property bytes. The loop then
                    // writes the input length as eight little-endian bytes, lowest byte first,
                    // which makes a 13-byte prefix.
                    coder.WriteCoderProperties(outStream);
                    for (int i = 0; i < 8; i++)
                    {
                        outStream.WriteByte((byte)(inStream.Length >> (8 * i)));
                    }

                    long progressInBytes = 0;

                    coder.Code(inStream, outStream, inStream.Length, progressInBytes, null);
                    // This prefix is dropped from the stored payload; Decompress recreates it from
                    // the level and uncompressSize.
                    outStream.Position = 13;
                    outPut = new byte[outStream.Length - 13];
                    outStream.Read(outPut, 0, outPut.Length);
                }
            }

            //combine the frangment
            byte[] singleFrag = new byte[CompressFileConstants.HeaderLength];
            singleFrag[0] = CompressFileConstants.HeaderVer;
            // LZMA (1) times 16 plus Level2 (2) gives 18, the byte that tells Decompress to use
            // the level-2 property block.
            singleFrag[1] = (byte)((byte)CompressFile.CompressAlogorithem.LZMA * 16 + (byte)CompressFile.CompressLevel.Level2);
            byte[] compressLength = BitConverter.GetBytes(outPut.Length);
            Array.Copy(compressLength, 0, singleFrag, CompressFileConstants.compressSizePos, compressLength.Length);
            byte[] deCompressLength = BitConverter.GetBytes(inputBytes.Length);
            Array.Copy(deCompressLength, 0, singleFrag, CompressFileConstants.unCompressSizePos, deCompressLength.Length);

            List<byte> singleFragWithoutCRC = new List<byte>();
            singleFragWithoutCRC.AddRange(singleFrag);
            singleFragWithoutCRC.AddRange(outPut);

            // The CRC covers the 10-byte header and the payload and is appended in machine byte
            // order; the loop bound in ConvertToCompressFileArray leaves these last four bytes
            // unread.
            byte[] crc = BitConverter.GetBytes(CheckSumCrc32.GetCrc32CheckSum(singleFragWithoutCRC.ToArray()));
            singleFragWithoutCRC.AddRange(crc);

            return singleFragWithoutCRC.ToArray();
        }

        #endregion
    }
}
