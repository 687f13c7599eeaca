/*
 * Round-trips Tetra files through the utility classes. An XML document is saved mixed and read
 * back, S-record files are parsed into a MemoryImage, a MemoryImage is written to plain and mixed
 * S19 and read back, and Z19 packages are built from an S19. Each test works in its own temp
 * folder, created by the constructor and deleted with its contents by Dispose, which xUnit runs
 * around every test. Input under a wrong key, a bad row checksum, a mismatched terminator, a bad
 * info line and a non-archive are each checked to be refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.TetraSecurity;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P017_TetraUtility
{
    /// <summary>
    /// Mixed (encrypted and compressed) files, S19 files and Z19 packages. The Z19 reader keeps
    /// archive paths lower-cased, so the folder is a lower-case one under the temp folder.
    /// </summary>
    public class TetraFileTests : IDisposable
    {
        /// <summary>
        /// Guid format N gives 32 lower-case hex digits, so with the lower-case prefix the whole
        /// folder name stays lower-case.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p017-" + Guid.NewGuid().ToString("N"));

        public TetraFileTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Builds two units at decimal address strings: 4096 holds bytes 0 to 59 and 131072 holds
        /// bytes 100 to 109. 4096 fits a 16-bit address and 131072 does not, which is why the
        /// written S19 starts with S1 rows and ends with S2 rows and an S8 terminator.
        /// </summary>
        private static MemoryImage Image()
        {
            var image = new MemoryImage();
            var low = new FlashMemoryUnit();
            low.ChargeUnit("4096", Enumerable.Range(0, 60).Select(i => (byte)i).ToArray());
            var high = new FlashMemoryUnit();
            high.ChargeUnit("131072", Enumerable.Range(100, 10).Select(i => (byte)i).ToArray());
            image.AddItem(low);
            image.AddItem(high);
            return image;
        }

        private static void AssertSameImage(MemoryImage expected, MemoryImage actual)
        {
            Assert.Equal(expected.Count, actual.Count);
            for (int i = 0; i < expected.Count; i++)
            {
                Assert.Equal(expected[i].Address, actual[i].Address);
                Assert.Equal(expected[i].Data, actual[i].Data);
            }
        }

        [Fact]
        public void XmlSavedMixedIsReadBackAndIsNotPlainOnDisk()
        {
            // The sub folder is not created by the test, so the save also has to create it.
            string file = Path.Combine(_dir, "sub", "options.xml");
            var doc = new XmlDocument();
            doc.LoadXml("<root><Service ForceHwID=\"True\">1316</Service></root>");

            CryptAndZipUtilty.SaveXmlAndCompressMix(doc, file);

            Assert.False(CryptAndZipUtilty.IsXmlFile(file));
            Assert.Equal(doc.OuterXml, CryptAndZipUtilty.LoadXmlWhenDebugOrUnmixDecompressXml(file).OuterXml);

            // Content mixed under another key does not unmix.
            byte[] foreign = null;
            // Mixes three bytes under a 24-byte key of the test's own; the utility's unmix is
            // expected to throw on the result.
            CryptAndZip.CompressMixFile(new byte[] { 1, 2, 3 }, ref foreign, true, System.Text.Encoding.ASCII.GetBytes("ANOTHER_KEY_OF_24_BYTES!"), StrangeName.DefTwo);
            Assert.ThrowsAny<Exception>(() => CryptAndZipUtilty.UnmixDecompressBuffer2Buffer(foreign, out byte[] _));
        }

        [Fact]
        public void SRecordFileIsParsedIntoAMemoryImage()
        {
            string file = Path.Combine(_dir, "hello.s19");
            string[] rows =
            {
                "S00F000068656C6C6F202020202000003C",
                "S11F00007C0802A6900100049421FFF07C6C1B787C8C23783C6000003863000026",
                "S11F001C4BFFFFE5398000007D83637880010014382100107C0803A64E800020E9",
                "S111003848656C6C6F20776F726C642E0A0042",
                "S5030003F9",
                "S9030000FC",
            };
            File.WriteAllLines(file, rows);

            var record = new SRecord();
            Assert.True(record.LoadFromFile(file));
            Assert.Contains("hello", record.Signature);
            // The three S1 data rows hold 28, 28 and 14 data bytes, which is the count byte minus
            // two address bytes and one checksum byte. They sit at addresses 0, 0x1C and 0x38, and
            // since they are contiguous they form one unit of 70 bytes starting at 0.
            Assert.Equal(1, record.Image.Count);
            Assert.Equal("0", record.Image[0].Address);
            Assert.Equal(70u, record.Image[0].Size);
            // Offset 56 is 0x38, the third data row's address, and that row's 14 bytes end the
            // unit.
            Assert.Equal("Hello world.\n\0", System.Text.Encoding.ASCII.GetString(record.Image[0].Data, 56, 14));

            // A row whose checksum does not match, and a file whose terminator does not match its
            // rows (S8 after S1 rows), are refused.
            rows[3] = "S111003848656C6C6F20776F726C642E0A0043";
            // Only the row's last byte, its checksum, changes, from 42 to 43.
            File.WriteAllLines(file, rows);
            Assert.False(new SRecord().LoadFromFile(file));
            rows[3] = "S111003848656C6C6F20776F726C642E0A0042";
            // S8 closes a file of 24-bit S2 rows, but these are 16-bit S1 rows, whose terminator
            // is S9.
            rows[5] = "S804000000FB";
            File.WriteAllLines(file, rows);
            Assert.False(new SRecord().LoadFromFile(file));
        }

        [Fact]
        public void ImageWrittenToS19PlainAndMixedReadsBackTheSame()
        {
            var writer = new SRecord();
            Assert.True(writer.LoadFromImage(Image(), "FW", 16));
            string plain = Path.Combine(_dir, "plain.s19");
            string mixed = Path.Combine(_dir, "mixed.s19");
            Assert.True(writer.WriteToS19(plain));
            Assert.True(writer.WriteToS19WithCryptAndCompress(mixed));

            string[] lines = File.ReadAllLines(plain);
            Assert.StartsWith("S0", lines[0]);
            Assert.StartsWith("S1", lines[1]);
            Assert.StartsWith("S2", lines[lines.Length - 2]);
            Assert.StartsWith("S8", lines[lines.Length - 1]);
            // The mixed file starts with the S19 encryption header bytes rather than with a plain
            // S0 row.
            Assert.Equal(CryptAndZip.S19EncryptionHeader, File.ReadAllBytes(mixed).Take(CryptAndZip.S19EncryptionHeader.Length));

            // The same LoadFromFile call reads both files, so the reader tells the mixed file from
            // the plain one by itself.
            foreach (string file in new[] { plain, mixed })
            {
                var reader = new SRecord();
                Assert.True(reader.LoadFromFile(file));
                Assert.Equal("FW", reader.Signature);
                AssertSameImage(Image(), reader.Image);
            }
        }

        [Fact]
        public void Z19PackageMadeFromAnS19ReadsBackAndACorruptOneIsRefused()
        {
            string s19 = Path.Combine(_dir, "firmware.s19");
            var writer = new SRecord();
            writer.LoadFromImage(Image(), "^s=Firmware^o=0^m=25", 0);
            writer.WriteToS19(s19);
            string z19 = Path.Combine(_dir, "r01.001.0106.z19");

            // The info text becomes the package's CPVer, and the S19 becomes its firmware record
            // with the signature unchanged.
            Z19File.MakeZ19File(s19, "0106", z19);

            var package = new Z19File(z19);
            Assert.Equal("0106", package.CPVer);
            Assert.Equal("^s=Firmware^o=0^m=25", package.FirmwareRecord.Signature);
            AssertSameImage(Image(), package.FirmwareRecord.Image);

            // A short info line that is neither CODEPLUG= nor "TAG -> path".
            string broken = Path.Combine(_dir, "broken.z19");
            Z19File.MakeZ19File(s19, "0106\nnot a tag line", broken);
            // The lambda covers both the constructor and CPVer, so the check passes whichever of
            // the two throws.
            Assert.Throws<CCustomException>(() => new Z19File(broken).CPVer);

            // Not an archive at all.
            string garbage = Path.Combine(_dir, "garbage.z19");
            File.WriteAllBytes(garbage, new byte[200]);
            Assert.Throws<ZipException>(() => new Z19File(garbage).CPVer);
        }
    }
}
