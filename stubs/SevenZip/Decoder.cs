// Stand-in for the LZMA SDK (outside code, not served by a registry): the LZMA decoder, handing the
// decompression on to SharpCompress.
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    /// <summary>
    /// Decodes a raw LZMA stream with the five property bytes given to SetDecoderProperties.
    /// </summary>
    public class Decoder
    {
        private byte[] decoderProperties;
        private MemoryStream presetDictionary;

        public void SetDecoderProperties(byte[] properties)
        {
            decoderProperties = properties;
        }

        /// <summary>
        /// Takes the rest of the stream as history the decoded data may refer back to. The
        /// encoder here trains on nothing, so no stream it makes refers back into this history.
        /// </summary>
        public bool Train(Stream stream)
        {
            presetDictionary = new MemoryStream();
            stream.CopyTo(presetDictionary);
            presetDictionary.Position = 0;
            return true;
        }

        /// <summary>
        /// Decodes without the trained history: the SDK decodes the first byte in a fresh literal
        /// context whatever the history, while SharpCompress would take the history's last byte
        /// as its context and misread the stream.
        /// </summary>

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, object progress)
        {
            using (var lzma = new LzmaStream(decoderProperties, inStream, inSize, outSize, null, false))
            {
                lzma.CopyTo(outStream);
            }
        }
    }
}
