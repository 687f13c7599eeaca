/*
 * Checks three TETRA helpers on their own: text conversion through code page 9999 together with
 * the Latin-1 test, a save-then-reload round trip of the options store through a temporary file,
 * and FastLZ compression and decompression of one buffer.
 */
using System;
using System.IO;
using System.Linq;
using Pritatro.Common.Communication.CompressionWrapper;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P017_TetraUtility
{
    public class TetraTextAndOptionTests
    {
        [Fact]
        public void TetraRussianCodepageEncodesAndDecodesCyrillicText()
        {
            var encoding = CodepageUtil.GetEncoding(9999);
            byte[] bytes = encoding.GetBytes("ПРИВЕТ, radio");
            // "ПРИВЕТ, radio" has 13 characters, so a length of 13 shows that every character, the
            // Cyrillic ones included, takes exactly one byte.
            Assert.Equal(13, bytes.Length);
            Assert.Equal("ПРИВЕТ, radio", encoding.GetString(bytes));
            Assert.True(CodepageUtil.IsLatin1String("radio"));
            Assert.False(CodepageUtil.IsLatin1String("Привет"));
        }

        [Fact]
        public void OptionsAreSavedMixedAndLoadedBack()
        {
            IOptionsDatabase options = OptionsDatabaseSingleton.Instance;
            string saved = options.DatabasePath;
            // A fresh GUID-named file in the temp folder keeps the test away from the real options
            // database; the finally block puts the old path back and deletes this file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                options.DatabasePath = file;
                options.SetValue(TetraCommConstants.OPTIONS_SERVICE_SECTION, TetraCommConstants.OPT_CPS_TEST_MODE, true);
                options.Save();
                Assert.False(CryptAndZipUtilty.IsXmlFile(file));

                options.SetValue(TetraCommConstants.OPTIONS_SERVICE_SECTION, TetraCommConstants.OPT_CPS_TEST_MODE, false);
                // The in-memory value is false at this point; Load(true) rereads the file, so
                // IsCPSInTestMode returning true proves that the saved true came back from disk.
                options.Load(true);
                Assert.True(TetraCommConstants.IsCPSInTestMode());
            }
            finally
            {
                options.DatabasePath = saved;
                File.Delete(file);
            }
        }

        [Fact]
        public void FastLZCompressedBlockDecompressesToTheSameBytes()
        {
            var random = new Random(5);
            // Seed 5 makes the data repeatable: positions where i % 700 is below 400 hold a
            // period-13 pattern (1800 of the 3000 bytes) and the rest are random (1200 bytes), so
            // the buffer compresses, but not trivially.
            byte[] data = Enumerable.Range(0, 3000).Select(i => i % 700 < 400 ? (byte)(i % 13) : (byte)random.Next(256)).ToArray();
            byte[] compressed = new byte[TetraCommConstants.MAX_COMPRESS_WRITE_SIZE * 2];
            // length goes into each call as the input size and comes back as the output size.
            uint length = (uint)data.Length;

            FastLZWrapper.DataCompress(data, compressed, ref length);
            Assert.True(length < data.Length);

            byte[] output = new byte[data.Length];
            FastLZWrapper.DataDecompress(compressed.Take((int)length).ToArray(), output, ref length);
            Assert.Equal((uint)data.Length, length);
            Assert.Equal(data, output);
        }
    }
}
