// Stand-in for the LZMA SDK (outside code, not served by a registry): the LZMA encoder, handing the
// compression on to SharpCompress.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Encodes a raw LZMA stream with the properties set by SetCoderProperties.
    /// </summary>
    public class Encoder
    {
        private int dictionarySize = 1 << 22;
        private int posStateBits = 2;
        private int litContextBits = 3;
        private int litPosBits = 0;
        private int numFastBytes = 32;
        private bool endMarker;

        public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
        {
            for (int i = 0; i < propIDs.Length; i++)
            {
                switch (propIDs[i])
                {
                    case CoderPropID.DictionarySize: dictionarySize = (int)properties[i]; break;
                    case CoderPropID.PosStateBits: posStateBits = (int)properties[i]; break;
                    case CoderPropID.LitContextBits: litContextBits = (int)properties[i]; break;
                    case CoderPropID.LitPosBits: litPosBits = (int)properties[i]; break;
                    case CoderPropID.NumFastBytes: numFastBytes = (int)properties[i]; break;
                    case CoderPropID.EndMarker: endMarker = (bool)properties[i]; break;
                }
            }
        }

        /// <summary>
        /// Writes the five property bytes: lc/lp/pb packed in one byte, then the dictionary size.
        /// </summary>
        public void WriteCoderProperties(Stream outStream)
        {
            outStream.WriteByte((byte)((posStateBits * 5 + litPosBits) * 9 + litContextBits));
            outStream.Write(BitConverter.GetBytes(dictionarySize), 0, 4);
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, object progress)
        {
            var encoderProperties = new LzmaEncoderProperties(endMarker, dictionarySize, numFastBytes);
            var buffered = new MemoryStream();
            using (var lzma = new LzmaStream(encoderProperties, false, buffered))
            {
                inStream.CopyTo(lzma);
            }
            byte[] encoded = buffered.ToArray();
            outStream.Write(encoded, 0, encoded.Length);
        }
    }
}
