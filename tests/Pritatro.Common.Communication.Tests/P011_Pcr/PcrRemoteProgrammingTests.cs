/*
 * Programs a repeater remotely through a PcrStart. AttachRemote registers the radio's remote
 * programming peer with LEDeviceManager, builds a PCRRemoteDeviceProfile for it and attaches that
 * profile through the manager. Each test then runs its work inside sessions that InSession opens
 * and closes. The tests cover codeplug writes and reads for NVM and file storage, archive reads
 * and writes that also return partition images, and firmware and tuning image updates written from
 * S-record files that SRecords builds. Results are checked against what the radio recorded, such
 * as pcr.Radio.Xcmp.Images, and against the codeplugs the device returns.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.PCRRemoteProgramming;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// Remote programming of a repeater from the start: the remote device the manager builds, the
    /// P2P pipe through the repeater's link-establishment peer (TLS-PSK), the remote login, the RP
    /// sequence managers (NVM, file storage, archive sessions) over XNL (normal operations) and RNL
    /// (RP mode), and the radio stand-in. The repeater is held by the UDP device manager, which
    /// outlives a start, so each test lets it forget the address first.
    /// </summary>
    [Collection("UDP announcement port")]
    public class PcrRemoteProgrammingTests
    {
        /// <summary>
        /// The same key serves as the radio's rpPsk and as the profile's Password, so the TLS-PSK
        /// link and the login both succeed unless a test changes the password.
        /// </summary>
        private const string Psk = "0123456789ABCDEF";

        private static ITorlalioDevice AttachRemote(PcrStart pcr, RadioStorage storage = RadioStorage.NvmOnly)
        {
            var peer = pcr.Radio.RemoteProgramming;
            // The peer is reached by its ID at the loopback address, on the port the running peer
            // reports rather than a port from the settings.
            LEDeviceManager.Instance.RegisterPeer(peer.PeerId, new IPEndPoint(IPAddress.Loopback, peer.Port));
            var profile = new PCRRemoteDeviceProfile
            {
                PID = PCRRemoteDeviceDetector.PCR_REMOTE_REPEATER_PID,
                IPAddress = "127.0.0.1",
                PeerId = peer.PeerId,
                Storage = storage,
                RadioSerialNumber = "867TSA0077",
                PasswordId = "STANDIN-RP",
                Password = Psk
            };
            UDPDeviceManager.Instance.Remove(profile);
            pcr.Manager.AttachDevice(profile);
            return pcr.Manager.GetDevice(profile.RadioIdString);
        }

        private static PcrStart Start()
        {
            // rpPsk gives the radio the same key as Psk. rpPeerPort=0 leaves the actual port to be
            // read from the peer in AttachRemote.
            return new PcrStart(WorkMode.PermanentMode, "rpPeerPort=0", "rpPsk=" + Psk);
        }

        private static void InSession(ITorlalioDevice device, RadioOperation operation, System.Action job, bool archive = false)
        {
            // The second SessionParameter argument selects an archive session; every test passes 0
            // as the first.
            device.OpenSession(operation, new SessionParameter(0, archive));
            try
            {
                job();
            }
            finally
            {
                // Closing in finally keeps a failed job from leaving a session open for the next
                // InSession call.
                device.CloseSession(false);
            }
        }

        [Fact]
        public void ACodeplugWrittenOverTheRemoteLinkIsReadBack()
        {
            using (var pcr = Start())
            {
                ITorlalioDevice device = AttachRemote(pcr);
                var items = new IshItemCollection();
                items.AddItem(0x80, 0x10, 1, 4, new byte[] { 1, 2, 3, 4 });
                var pba = new PbaObject();
                pba.SetCodeplug(items);
                // The codeplug holds one 4-byte item in partition 0x80; the separate read session
                // must return it unchanged.
                InSession(device, RadioOperation.Write, () => device.WriteDevice(pba, null));

                PbaObject read = null;
                InSession(device, RadioOperation.Read, () => read = device.ReadDevice(new PbaObject()));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, read.GetCodeplugInIshItemCollection()[new IshHeader(0x80, 0x10, 1)].Data);
            }
        }

        [Fact]
        public void ACodeplugWrittenToAFileStorageRepeaterIsReadBackAndAnArchiveWriteGivesTheMergedCodeplug()
        {
            using (var pcr = Start())
            {
                ITorlalioDevice device = AttachRemote(pcr, RadioStorage.File);
                var items = new IshItemCollection();
                items.AddItem(0x80, 0x10, 1, 4, new byte[] { 5, 6, 7, 8 });
                var pba = new PbaObject();
                pba.SetCodeplug(items);
                InSession(device, RadioOperation.Write, () =>
                {
                    // With File storage, a plain write session runs through
                    // PCRRPFileSequenceManager.
                    Assert.IsType<PCRRPFileSequenceManager>(((TorlalioDevice)device).SequenceManager);
                    device.WriteDevice(pba, null);
                });

                PbaObject read = null;
                InSession(device, RadioOperation.Read, () => read = device.ReadDevice(new PbaObject()));
                Assert.Equal(new byte[] { 5, 6, 7, 8 }, read.GetCodeplugInIshItemCollection()[new IshHeader(0x80, 0x10, 1)].Data);

                // The archive session gives back the radio's codeplug with the written partition replaced.
                items = new IshItemCollection();
                items.AddItem(0x80, 0x11, 1, 2, new byte[] { 9, 9 });
                pba = new PbaObject();
                pba.SetCodeplug(items);
                PbaObject written = null;
                InSession(device, RadioOperation.Write, () =>
                {
                    // With archive set, the same file storage device uses
                    // PCRRMRPFileSequenceManager instead.
                    Assert.IsType<PCRRMRPFileSequenceManager>(((TorlalioDevice)device).SequenceManager);
                    written = device.WriteDevice(pba, null);
                }, true);
                // The merged codeplug holds the new (0x80, 0x11, 1) item and the (0x87, 0x1130, 0)
                // item from the radio's codeplug, but no longer the (0x80, 0x10, 1) item written
                // earlier.
                IshItemCollection merged = written.GetCodeplugInIshItemCollection();
                Assert.Equal(new byte[] { 9, 9 }, merged[new IshHeader(0x80, 0x11, 1)].Data);
                Assert.False(merged.ContainsHeader(new IshHeader(0x80, 0x10, 1)));
                Assert.Equal(new byte[] { 1 }, merged[new IshHeader(0x87, 0x1130, 0)].Data);
            }
        }

        [Fact]
        public void AnUpdateFileIsWrittenToAFileStorageRepeaterInHugeBlocks()
        {
            // 70000 bytes of i * 3, each wrapped to a byte, make up the nand image; ftl and file
            // are small.
            byte[] nand = Enumerable.Range(0, 70000).Select(i => (byte)(i * 3)).ToArray();
            byte[] ftl = { 1, 2, 3, 4 }, file = { 9, 8, 7 };
            string updateFile = PcrUpdateTests.UpdateFile(nand, ftl, file);
            try
            {
                using (var pcr = Start())
                {
                    ITorlalioDevice device = AttachRemote(pcr, RadioStorage.NvmAndFile);
                    // Init, with a progress indicator, runs before the update session is opened.
                    device.Init(null, RadioOperation.UpdateDevice, new IteratedProgressIndicator(null, 1));
                    InSession(device, RadioOperation.UpdateDevice, () => device.UpdateDevice(PcrUpdateTests.Update(updateFile), false));

                    // The radio keeps each written image under a key. Both images must arrive byte
                    // for byte, and the radio must have left program mode afterwards.
                    Assert.Equal(nand, pcr.Radio.Xcmp.Images["nand:5:10-1F"]);
                    Assert.Equal(ftl, pcr.Radio.Xcmp.Images["ftl:6:0-3"]);
                    Assert.False(pcr.Radio.Xcmp.InProgramMode);
                }
            }
            finally
            {
                File.Delete(updateFile);
            }
        }

        [Fact]
        public void AnArchiveReadAndWriteAlsoReadThePartitionImagesInRpMode()
        {
            using (var pcr = Start())
            {
                ITorlalioDevice device = AttachRemote(pcr);
                PbaObject read = null;
                InSession(device, RadioOperation.Read, () =>
                {
                    // An archive read session with NVM storage uses PCRRPFullCPSequenceManager.
                    Assert.IsType<PCRRPFullCPSequenceManager>(((TorlalioDevice)device).SequenceManager);
                    read = device.ReadDevice(new PbaObject());
                }, true);

                Assert.Equal(new byte[] { 0, 0, 0, 1 }, read.GetCodeplugInIshItemCollection()[new IshHeader(0x80, 0x0001, 0)].Data);
                // The partitions of both boards, as S-records; the tuning partition holds the radio's tuning item.
                var images = read.UpdateData.MemoryImages.Cast<PcrMemoryImage>().ToList();
                var types = new[] { RadioImage.UpdateFileType.PSDT, RadioImage.UpdateFileType.SEC, RadioImage.UpdateFileType.TUN };
                // There are six images, PSDT, SEC and TUN once per board: the first three are
                // local, the last three are marked RemoteImage.
                Assert.Equal(types.Concat(types), images.Select(image => image.FileType));
                Assert.Equal(new[] { false, false, false, true, true, true }, images.Select(image => image.RemoteImage));
                // images[2] is the first board's TUN image, and its S-record text must contain
                // this record.
                Assert.Contains("2001000000021234FFFF", Encoding.ASCII.GetString(images[2].fileData));

                // An archive write signs in again in RP mode with the password it is given, and reads the images after the write.
                var items = new IshItemCollection();
                items.AddItem(0x80, 0x10, 1, 2, new byte[] { 7, 7 });
                var pba = new PbaObject();
                pba.SetCodeplug(items);
                PbaObject written = null;
                // The written PbaObject must carry the new (0x80, 0x10, 1) item and the six images
                // read after the write.
                InSession(device, RadioOperation.Write, () => written = device.WriteDevice(pba, Psk), true);
                Assert.Equal(new byte[] { 7, 7 }, written.GetCodeplugInIshItemCollection()[new IshHeader(0x80, 0x10, 1)].Data);
                Assert.Equal(6, written.UpdateData.MemoryImages.Count);
            }
        }

        [Fact]
        public void AFirmwareImageIsWrittenAndCommittedInRpModeAndAWrongPasswordIsRefused()
        {
            byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            using (var pcr = Start())
            {
                ITorlalioDevice device = AttachRemote(pcr);
                // A 600-byte CPG_IMAGE goes through Update; the radio must end in RP mode with the
                // bytes stored under rp:CPG1.
                Update(device, new PcrMemoryImage { FileType = RadioImage.UpdateFileType.CPG_IMAGE }, image);

                Assert.True(pcr.Radio.RemoteProgramming.InRpMode);
                Assert.Equal(image, pcr.Radio.Xcmp.Images["rp:CPG1"]);

                // The login takes the password the application sets; the link's TLS keeps the pre-shared key.
                device.DeviceInfo.ConnectionInfo.AuthInfo.PreSharedKey_Material = "ABCD";
                // ABCD does not match the radio's rpPsk, so opening the session fails with
                // REMOTE_DEVICE_AUTH_FAILED.
                var error = Assert.Throws<CommonCommunicationException>(() => device.OpenSession(RadioOperation.Read, new SessionParameter(0, false)));
                Assert.Equal((int)CommonCommunicationErrorCode.REMOTE_DEVICE_AUTH_FAILED, error.ErrorCode);

                // The refused login left no session open: the next one, with the right password, opens.
                device.DeviceInfo.ConnectionInfo.AuthInfo.PreSharedKey_Material = Psk;
                InSession(device, RadioOperation.Read, () => { });
            }
        }

        [Fact]
        public void ARemoteOnlyTuningImageIsWrittenToADualBoardRepeater()
        {
            byte[] image = Enumerable.Range(0, 64).Select(i => (byte)i).ToArray();
            using (var pcr = Start())
            {
                // A TUN image marked RemoteImage is stored under rp:FILE; its 64 bytes make two
                // 32-byte S-records.
                Update(AttachRemote(pcr), new PcrMemoryImage { FileType = RadioImage.UpdateFileType.TUN, RemoteImage = true }, image);
                Assert.Equal(image, pcr.Radio.Xcmp.Images["rp:FILE"]);
            }
        }

        /// <summary>
        /// An update session writing the image's data from an S-record file.
        /// </summary>
        private static void Update(ITorlalioDevice device, PcrMemoryImage memoryImage, byte[] data)
        {
            // The temporary file holds the S-records, and the finally block deletes it whether or
            // not the update succeeds.
            memoryImage.FilePath = Path.GetTempFileName();
            File.WriteAllText(memoryImage.FilePath, SRecords(0x08000000, data));
            try
            {
                // Both UpdateData and PreUpdateData are set, but the image goes into UpdateData
                // only.
                var update = new PbaObject { UpdateData = new UpdateDeviceData(), PreUpdateData = new UpdateDeviceData() };
                update.UpdateData.MemoryImages.Add(memoryImage);
                device.Init(null, RadioOperation.UpdateDevice, new IteratedProgressIndicator(null, 1));
                InSession(device, RadioOperation.UpdateDevice, () => device.UpdateDevice(update, false));
            }
            finally
            {
                File.Delete(memoryImage.FilePath);
            }
        }

        /// <summary>
        /// S3 records of 32 bytes each from the address on.
        /// </summary>
        private static string SRecords(uint address, byte[] data)
        {
            var text = new StringBuilder();
            // Each pass takes up to 32 bytes, so 600 bytes give 18 records of 32 and a last record
            // of 24.
            for (int offset = 0; offset < data.Length; offset += 32)
            {
                // The array holds the count byte, four address bytes, then the data; the checksum
                // is appended to the text separately.
                byte[] record = new byte[4 + 1 + System.Math.Min(32, data.Length - offset)];
                uint at = address + (uint)offset;
                // The count covers address, data and checksum, 4 + n + 1, which equals the array
                // length: 32 data bytes give 37 (0x25).
                record[0] = (byte)(record.Length);
                record[1] = (byte)(at >> 24);
                record[2] = (byte)(at >> 16);
                record[3] = (byte)(at >> 8);
                record[4] = (byte)at;
                System.Buffer.BlockCopy(data, offset, record, 5, record.Length - 5);
                // This is the standard S-record checksum: the ones' complement of the low byte of
                // the sum of the count, address and data bytes.
                byte sum = (byte)~record.Aggregate(0, (total, b) => total + b);
                // BitConverter writes uppercase hex pairs joined by dashes, and the dashes are
                // removed. The first 32-byte record at 0x08000000 therefore starts S32508000000.
                text.Append("S3").Append(System.BitConverter.ToString(record).Replace("-", string.Empty)).Append(sum.ToString("X2")).Append('\n');
            }
            return text.ToString();
        }
    }
}
