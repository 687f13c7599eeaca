using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// The wired CPS jobs of a PCR radio from the start: the device the manager builds for the
    /// attached radio, its sessions, the PCR CPS sequence managers, XCMP over the TCP pipe, and
    /// the radio stand-in.
    /// </summary>
    public class PcrWiredJobTests
    {
        /// <summary>
        /// Radio-side directory for voice announcement files; the read-back expects the file's path
        /// without this prefix.
        /// </summary>
        private const string VaDir = "/opt/pcr/rel/data/va/";
        private const string SensorDir = "/opt/pcr/rel/data/teds/";
        /// <summary>
        /// Passed to the sessions that carry packs and file sets; the plain codeplug and password
        /// sessions pass null instead.
        /// </summary>
        private static readonly SessionParameter Archive = new SessionParameter(0, true);

        /// <summary>
        /// Builds three items in partition 0x80: the first holds the caller's bytes with their
        /// count as its size, the second is a fixed 3-byte item, and the third is a 300-byte item
        /// whose bytes run 0 to 255 and then wrap to 0 to 43. Only the first item varies between
        /// calls, which lets a test tell which write the radio kept.
        /// </summary>
        private static IshItemCollection Codeplug(params byte[] firstItem)
        {
            var items = new IshItemCollection();
            items.AddItem(0x80, 0x10, 1, firstItem.Length, firstItem);
            items.AddItem(0x80, 0x10, 2, 3, new byte[] { 7, 8, 9 });
            items.AddItem(0x80, 0x22, 0, 300, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            return items;
        }

        private static PbaObject Pba(IshItemCollection codeplug)
        {
            var pba = new PbaObject();
            pba.SetCodeplug(codeplug);
            return pba;
        }

        /// <summary>
        /// The file size is always the content length.
        /// </summary>
        private static FileItem File(string path, params byte[] content)
        {
            return new FileItem(0, path, content.Length, content);
        }

        /// <summary>
        /// The session is closed in finally even when the job throws, so a failing job never leaves
        /// a session open for the next call. CloseSession gets false on every path.
        /// </summary>
        private static T InSession<T>(ITorlalioDevice device, RadioOperation operation, SessionParameter parameter, System.Func<T> job)
        {
            device.OpenSession(operation, parameter);
            try
            {
                return job();
            }
            finally
            {
                device.CloseSession(false);
            }
        }

        [Fact]
        public void TheAttachedRadioIsPrefetchedWithItsDeviceInfo()
        {
            using (var pcr = PcrStart.Wired(WorkMode.SIMPLIFY, "serial=867TSA0042", "model=H98QDH9PW7AN", "softwareVersion=R02.01.00", "region=3"))
            {
                ITorlalioDevice device = pcr.AttachWired();

                // Attaching alone prefetches the device; no session is opened before its info is
                // read.
                Assert.Equal(RadioState.Prefetched, device.radioState);
                Assert.Equal("867TSA0042", device.DeviceInfo.SerialNumber);
                Assert.Equal("H98QDH9PW7AN", device.DeviceInfo.ModelNumber);
                Assert.Equal("R02.01.00", device.DeviceInfo.SoftwareVersion);
                // The device reports family Paradise, although the manager was started for PCR.
                Assert.Equal(ProductFamily.Paradise, device.DeviceInfo.Family);
                var extended = Assert.IsType<PCRDeviceInfo>(device.ExtendedDeviceInfo);
                // This test's settings do not set the UUID or the codeplug version.
                Assert.Equal("C4FC39D8DEF24B779D1CB719AF26A269", extended.UUID);
                Assert.Equal(3, extended.Region);
                Assert.Equal("170000", extended.CodeplugVersion);
            }
        }

        [Fact]
        public void ACodeplugWrittenIsReadBackAndAChangedWriteReplacesIt()
        {
            using (var pcr = PcrStart.Wired(WorkMode.PermanentMode))
            {
                ITorlalioDevice device = pcr.AttachWired();
                // The first write holds the full three-item codeplug with a 4-byte first item.
                InSession(device, RadioOperation.Write, null, () => device.WriteDevice(Pba(Codeplug(1, 2, 3, 4)), null));

                IshItemCollection changed = Codeplug(5, 6);
                // The second codeplug drops item 0x80/0x10/2 and shortens the first item to two
                // bytes, so the read-back shows whether the radio replaced the first write or
                // merged the two.
                changed.Remove(new IshHeader(0x80, 0x10, 2));
                InSession(device, RadioOperation.Write, null, () => device.WriteDevice(Pba(changed), null));
                // Closing the write session must take the radio out of program mode.
                Assert.False(pcr.Radio.Xcmp.InProgramMode);

                PbaObject read = InSession(device, RadioOperation.Read, null, () => device.ReadDevice(new PbaObject()));
                IshItemCollection codeplug = read.GetCodeplugInIshItemCollection();
                // The application partition holds what was written; the radio's other partitions are read as they are.
                Assert.Equal(changed.Headers.OrderBy(h => h.IshType), codeplug.Headers.Where(h => h.PartitionNumber == 0x80).OrderBy(h => h.IshType));
                // This test never writes partition 0x87, so this header can only come from the
                // radio's own data.
                Assert.Contains(new IshHeader(0x87, 0x1130, 0), codeplug.Headers);
                // The first item reads back as {5, 6} from the second write, not {1, 2, 3, 4}.
                Assert.Equal(new byte[] { 5, 6 }, codeplug[new IshHeader(0x80, 0x10, 1)].Data);
                Assert.Equal(300, codeplug[new IshHeader(0x80, 0x22, 0)].Data.Length);
                Assert.Equal("170000", read.CodeplugData.CPVersion);
            }
        }

        [Fact]
        public void LanguageAndTtsPacksOfAWriteAreSyncedAndReadBack()
        {
            // These temp files act as the pack files; their sizes, 1500 and 700 bytes, match the
            // Size given to each pack below.
            string pack = Path.GetTempFileName(), tts = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(pack, new byte[1500]);
            System.IO.File.WriteAllBytes(tts, new byte[700]);
            try
            {
                using (var pcr = PcrStart.Wired(WorkMode.PermanentMode, "packSpace=10000"))
                {
                    ITorlalioDevice device = pcr.AttachWired();
                    PbaObject pba = Pba(Codeplug(1));
                    pba.LanguagePackData = new LanguagePackData();
                    pba.LanguagePackData.LanguagePacks.Add(new PcrLanguagePackInfo { PackID = "fr-fr", Name = "fr-fr", Size = 1500, PackFilePath = pack });
                    pba.TTSLanguagePackData = new LanguagePackData();
                    pba.TTSLanguagePackData.LanguagePacks.Add(new TTSLanguagePackInfo { PackID = "de-de", Name = "de-de", Size = 700, PackFilePath = tts });

                    PbaObject written = InSession(device, RadioOperation.Write, Archive, () => device.WriteDevice(pba, null));
                    // Worked numbers: 10000 - 1500 = 8500 for language packs and 10000 - 700 =
                    // 9300 for TTS packs, so each kind is counted separately against the full
                    // room.
                    Assert.Equal(10000u - 1500, written.LanguagePackData.AvailableSpace);
                    Assert.Equal(10000u - 700, written.TTSLanguagePackData.AvailableSpace);

                    PbaObject read = InSession(device, RadioOperation.Read, Archive, () => device.ReadDevice(new PbaObject()));
                    // Each kind must read back exactly the one pack written, with its own info
                    // type.
                    var language = Assert.IsType<PcrLanguagePackInfo>(Assert.Single(read.LanguagePackData.LanguagePacks));
                    Assert.Equal("fr-fr", language.PackID);
                    Assert.Equal(1500u, language.Size);
                    Assert.Equal("de-de", Assert.IsType<TTSLanguagePackInfo>(Assert.Single(read.TTSLanguagePackData.LanguagePacks)).PackID);
                }
            }
            finally
            {
                System.IO.File.Delete(pack);
                System.IO.File.Delete(tts);
            }
        }

        [Fact]
        public void VoiceAnnouncementAndSensorFilesOfAWriteAreSyncedAndReadBack()
        {
            using (var pcr = PcrStart.Wired(WorkMode.PermanentMode))
            {
                ITorlalioDevice device = pcr.AttachWired();
                // A stale voice file is put on the radio first; the later write must remove it,
                // because the read-back expects hello.wav alone. The job returns 0 only because
                // InSession needs a value.
                InSession(device, RadioOperation.Write, null, () =>
                {
                    device.WriteFile(File(VaDir + "old.wav", 1, 1));
                    return 0;
                });

                PbaObject pba = Pba(Codeplug(1));
                pba.FileSetList.Add(new FileSet { Name = "VoiceAnnouncement", FileItemsList = new List<FileItem> { File(VaDir + "hello.wav", 1, 2, 3) } });
                pba.FileSetList.Add(new FileSet { Name = "SensorSettings", FileItemsList = new List<FileItem> { File(SensorDir + "s1.teds", 9, 9) } });
                InSession(device, RadioOperation.Write, Archive, () => device.WriteDevice(pba, null));

                PbaObject read = InSession(device, RadioOperation.Read, Archive, () => device.ReadDevice(new PbaObject()));
                // Single fails if old.wav survived the sync. FilePath comes back relative to
                // VaDir.
                FileItem va = Assert.Single(read.GetFileListBySetName("VoiceAnnouncement"));
                Assert.Equal("hello.wav", va.FilePath);
                Assert.Equal(new byte[] { 1, 2, 3 }, va.FileContent);
                Assert.Equal(new byte[] { 9, 9 }, Assert.Single(read.GetFileListBySetName("SensorSettings")).FileContent);
            }
        }

        [Fact]
        public void ABusyRadioRefusesTheWriteSessionAndAWrongPasswordCostsAnAttempt()
        {
            // password=0A0B0C sets the radio's local password; it is checked only after the busy
            // flag is cleared.
            using (var pcr = PcrStart.Wired(WorkMode.PermanentMode, "password=0A0B0C"))
            {
                ITorlalioDevice device = pcr.AttachWired();
                // While the radio is busy a read session still opens, and only the write session's
                // entry into program mode is refused.
                pcr.Radio.Xcmp.Busy = true;
                var refused = Assert.Throws<CommonCommunicationException>(() => device.OpenSession(RadioOperation.Write, null));
                Assert.Equal((int)CommonCommunicationErrorCode.EnterProgramModeRespondError, refused.ErrorCode);
                Assert.Equal(RadioOperation.Read, InSession(device, RadioOperation.Read, null, () => RadioOperation.Read));

                pcr.Radio.Xcmp.Busy = false;
                // The wrong password differs from the right one only in its last byte; after this
                // one failed try, four attempts remain.
                PasswordStatus wrong = InSession(device, RadioOperation.Read, null, () => device.ValidateLocalPassword("0A0B0D"));
                Assert.False(wrong.IsPasswordValidationSuccess);
                Assert.Equal(4, wrong.RemainingAttempts);
                // The right password still succeeds after the failed attempt.
                Assert.True(InSession(device, RadioOperation.Read, null, () => device.ValidateLocalPassword("0A0B0C")).IsPasswordValidationSuccess);
            }
        }

        [Fact]
        public void APackLargerThanTheRadiosRoomIsRefused()
        {
            string pack = Path.GetTempFileName();
            System.IO.File.WriteAllBytes(pack, new byte[3000]);
            try
            {
                // packSpace=2000 is less than the pack's 3000 bytes.
                using (var pcr = PcrStart.Wired(WorkMode.PermanentMode, "packSpace=2000"))
                {
                    ITorlalioDevice device = pcr.AttachWired();
                    var packs = new LanguagePackData();
                    packs.LanguagePacks.Add(new PcrLanguagePackInfo { PackID = "it-it", Name = "it-it", Size = 3000, PackFilePath = pack });

                    // The job throws inside InSession, whose finally still closes the write
                    // session before Assert.Throws sees the exception.
                    var full = Assert.Throws<CommonCommunicationException>(() => InSession(device, RadioOperation.Write, null, () =>
                    {
                        device.WriteLanguagePacks(packs);
                        return 0;
                    }));
                    Assert.Equal((int)CommonCommunicationErrorCode.SendLanguagePackToRadioError, full.ErrorCode);
                    // The refused pack must not be listed afterwards.
                    Assert.Empty(InSession(device, RadioOperation.Read, null, () => device.ReadLanguagePacksInfo()).LanguagePacks);
                }
            }
            finally
            {
                System.IO.File.Delete(pack);
            }
        }
    }
}
