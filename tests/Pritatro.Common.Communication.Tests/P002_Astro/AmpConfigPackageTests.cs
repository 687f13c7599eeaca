/*
 * Tests the AMP application-processor path. A device attached with AstroStart.AttachAp writes,
 * reads and updates, and the tests then inspect the HTTP job descriptor and the files the radio's
 * AMP side received. Job deserializes the JSON job text that side holds at the moment of each
 * call, so the read assertion near the end sees the read job, not the earlier write job. The
 * configuration package is unpacked as a zip and checked for its manifest entry first and the
 * codeplug entry second.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Pritatro.Common.Communication.AmpRequest.Models;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Utils;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AmpConfigPackageTests
    {
        /// <summary>
        /// Deserializes on every call rather than keeping a copy, so each assertion sees the job
        /// text as it stands at that point in the test.
        /// </summary>
        private static HttpJobDescriptor Job(AstroStart amp)
        {
            return JsonConvert.DeserializeObject<HttpJobDescriptor>(amp.Radio.Amp.Job);
        }

        [Fact]
        public void AConfigurationPackageIsBuiltPostedWithItsJobAndReadBackThroughTheStart()
        {
            // The radio answers the first request 503 with Retry-After, and the job is posted again.
            using (var amp = new AstroStart(ProductFamily.Amp, "ampBusy=1", "codeplugVersion=R02.01.00"))
            {
                // The AP device is separate from amp.Device; it is attached on the AMP HTTP port,
                // and the storage set next applies only to it.
                TorlalioDevice ap = amp.AttachAp();
                ap.DeviceInfo.RadioStorage = RadioStorage.NvmOnly;
                ap.OpenSession(RadioOperation.Write, new SessionParameter(0, false));
                // An AP device in a write session is expected to run the AMP AP sequence manager,
                // checked once the session is open.
                Assert.IsType<AmpApSequenceManager>(ap.SequenceManager);
                // Codeplug puts 9 as the first byte of its first item, which is why the read at
                // the end expects { 9, 2, 3, 4 }.
                ap.WriteDevice(AstroCodeplugTests.Codeplug("R02.01.00", 9), null);
                ap.CloseSession(false);

                Assert.Equal(JobType.WriteCodeplug, Job(amp).JobType);
                // The write job must carry exactly one file, the configuration package; Single
                // fails on zero files or on several.
                Assert.Equal(JobDescriptorFactory.ConfigPackageFileName, Job(amp).JobContent.Files.Single().FileName);
                using (var zip = new ZipArchive(new MemoryStream(amp.Radio.Amp.File(JobDescriptorFactory.ConfigPackageFileName))))
                {
                    // Entry order matters: the next line opens Entries[0] as the manifest, so
                    // Manifest.xml has to come first.
                    Assert.Equal(new[] { "Manifest.xml", "codeplug.cmp" }, zip.Entries.Select(e => e.FullName));
                    // The manifest's sourceFilename must name the codeplug entry inside the same
                    // archive.
                    Assert.Equal("codeplug.cmp", XDocument.Load(zip.Entries[0].Open()).Descendants("sourceFilename").Single().Value);
                }

                ap.OpenSession(RadioOperation.Read, new SessionParameter(0, false));
                PbaObject read = ap.ReadDevice(null);
                ap.CloseSession(false);
                // Job(amp) now yields the read job, which shows the AP read also goes through a
                // posted job.
                Assert.Equal(JobType.ReadCodeplug, Job(amp).JobType);
                // The version read back matches both the written codeplug and the radio's
                // codeplugVersion setting.
                Assert.Equal("R02.01.00", read.CodeplugData.CPVersion);
                Assert.Equal(new byte[] { 9, 2, 3, 4 }, read.GetCodeplugInIshItemCollection().First().Value.Data);
            }
        }

        [Fact]
        public void AFirmwareUpdatePostsAFirmwareJobWithTheDspImageAndTheConfigurationPackage()
        {
            using (var amp = new AstroStart(ProductFamily.Amp))
            {
                // A three-byte temporary file serves as the DSP image; its bytes must reach the
                // firmware package file unchanged, as checked below.
                string firmware = Path.GetTempFileName();
                File.WriteAllBytes(firmware, new byte[] { 0x50, 0x4B, 7 });
                PbaObject pba = AstroCodeplugTests.Codeplug("R02.00.00", 5);
                pba.UpdateData = new UpdateDeviceData();
                pba.UpdateData.MemoryImages.Add(new RadioImage { FilePath = firmware, FileType = RadioImage.UpdateFileType.DSP });

                TorlalioDevice ap = amp.AttachAp();
                ap.DeviceInfo.RadioStorage = RadioStorage.NvmOnly;
                ap.OpenSession(RadioOperation.UpdateDevice, new SessionParameter(0, false));
                ap.UpdateDevice(pba, false);
                ap.CloseSession(false);
                File.Delete(firmware);

                // A firmware job lists two files in this order, firmware package then
                // configuration package, so a change of order in the descriptor fails the test.
                Assert.Equal(new[] { JobDescriptorFactory.FirmwarePackageFileName, JobDescriptorFactory.ConfigPackageFileName },
                    Job(amp).JobContent.Files.Select(f => f.FileName));
                // The DSP image arrives byte for byte, with no repackaging.
                Assert.Equal(new byte[] { 0x50, 0x4B, 7 }, amp.Radio.Amp.File(JobDescriptorFactory.FirmwarePackageFileName));
                // Only the presence of the configuration package is checked here; its contents are
                // covered by the first test.
                Assert.NotNull(amp.Radio.Amp.File(JobDescriptorFactory.ConfigPackageFileName));
            }
        }
    }
}
