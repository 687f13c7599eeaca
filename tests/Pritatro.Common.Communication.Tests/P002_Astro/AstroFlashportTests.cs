/*
 * Tests a flash update from a Flashport upgrade file. The file is built here, flashed through
 * AstroFileFlashSequenceManager, and then the radio's partitions and codeplug file are inspected.
 * SRecords turns bytes at an address into S19 text via FlashMemoryUnit, MemoryImage and SRecord.
 * UpgradeFile wraps two such components in XML with a CRC-32 checksum over their text, and Update
 * points a PBA's memory images at that file by component name. A checksum that is off by one makes
 * the update fail with EMPTY_MEMORY_IMAGE_LIST.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonFile;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.TetraUtility;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AstroFlashportTests
    {
        private static string SRecords(uint address, byte[] data)
        {
            var unit = new FlashMemoryUnit();
            // The address is passed to ChargeUnit as decimal text, e.g. 0x1000 becomes "4096".
            unit.ChargeUnit(address.ToString(), data);
            var image = new MemoryImage();
            image.AddItem(unit);
            var records = new SRecord();
            records.LoadFromImage(image, "FW", 32);
            string path = Path.GetTempFileName();
            records.WriteToS19(path);
            // CRLF is turned into \n before the text goes into the XML and into its checksum.
            string text = File.ReadAllText(path).Replace("\r\n", "\n");
            // The temporary S19 file is only a step toward the text and is deleted at once.
            File.Delete(path);
            return text;
        }

        /// <summary>
        /// An upgrade file with a RAM downloader and an application; its checksum is off by one
        /// when it is to be damaged.
        /// </summary>
        private static string UpgradeFile(byte[] application, bool damaged)
        {
            var components = new[]
            {
                new XElement("Component", new XAttribute("name", "RAMDL"), SRecords(0x1000, new byte[] { 0xA5, 0x5A })),
                new XElement("Component", new XAttribute("name", "APP"), SRecords(0x20000, application)),
            };
            // CRC-32 over the UTF-8 of both component texts joined in order, RAMDL then APP;
            // swapping them changes the checksum.
            uint checksum = CheckSumCrc32.GetCrc32CheckSum(Encoding.UTF8.GetBytes(string.Concat(components.Select(c => c.Value))));
            string path = Path.GetTempFileName();
            // Stored as eight uppercase hex digits; damaged adds 1, so a CRC of 0x0000ABCD is
            // stored as 0000ABCE, and 0xFFFFFFFF wraps to 00000000 in the default unchecked
            // context.
            new XElement("FlashportUpgrade", new XAttribute("checksum", (checksum + (damaged ? 1u : 0u)).ToString("X8")), components).Save(path);
            return path;
        }

        private static PbaObject Update(string upgradeFile)
        {
            PbaObject pba = AstroCodeplugTests.Codeplug("R02.00.00", 3);
            pba.UpdateData = new UpdateDeviceData();
            // Both images point at the same file and are told apart by ComponentName, which must
            // match the Component name attributes.
            pba.UpdateData.MemoryImages.Add(new AstroMemoryImage { FilePath = upgradeFile, FileType = RadioImage.UpdateFileType.RAM_DOWNLOADER, ComponentName = "RAMDL" });
            pba.UpdateData.MemoryImages.Add(new AstroMemoryImage { FilePath = upgradeFile, FileType = RadioImage.UpdateFileType.ASTRO_APP, ComponentName = "APP" });
            return pba;
        }

        [Fact]
        public void AnUpgradeFileIsFlashedCopiedToTheInactivePartitionAndValidatedAndADamagedOneIsRefused()
        {
            // 3000 bytes of a repeating pattern, i * 7 wrapped to a byte.
            byte[] application = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            string good = UpgradeFile(application, false), damaged = UpgradeFile(application, true);
            using (var astro = new AstroStart())
            {
                astro.Open<AstroFileFlashSequenceManager>(RadioStorage.File, RadioOperation.UpdateDevice);
                astro.Device.UpdateDevice(Update(good), false);
                astro.Device.CloseSession(false);

                // Written into the active partition (A) in packets, then copied to B.
                byte[] flashed = astro.Radio.Xcmp.Partition("PDTB").Where(p => p.Key >= 0x20000).SelectMany(p => p.Value).ToArray();
                // The PDTB chunks at or above 0x20000, joined in the order the partition lists
                // them, must make up the whole application.
                Assert.Equal(application, flashed);
                // The RAM downloader sits in PDTA at 0x1000 as a single two-byte chunk.
                Assert.Equal(new byte[] { 0xA5, 0x5A }, astro.Radio.Xcmp.Partition("PDTA")[0x1000]);
                // The PBA's codeplug was written to /1_2_1.cmp during the update, with its first
                // byte 3.
                Assert.Equal(3, new PartitionCommonFile(true).Deserialize(astro.Radio.Xcmp.File("/1_2_1.cmp")).GetCodeplugInIshItemCollection().First().Value.Data[0]);

                // A fresh session is opened because the first one was closed.
                astro.Open<AstroFileFlashSequenceManager>(RadioStorage.File, RadioOperation.UpdateDevice);
                var refused = Assert.Throws<CommonCommunicationException>(() => astro.Device.UpdateDevice(Update(damaged), false));
                // A checksum mismatch shows up as EMPTY_MEMORY_IMAGE_LIST, not as a checksum error
                // code.
                Assert.Equal((int)CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST, refused.ErrorCode);
                astro.Device.CloseSession(false);
            }
            // The upgrade files are deleted only after the start is disposed; a failing assertion
            // leaves them in the temp folder.
            File.Delete(good);
            File.Delete(damaged);
        }
    }
}
