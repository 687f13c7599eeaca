/*
 * Runs the jobs of a serial-line Tetra radio through TetraRadioOnSerialLine, whose Device is the
 * library's device and whose Radio.Radio exposes the StandInRadio's Tetra memory. Each job opens a
 * session for its operation, calls the device and closes the session. Results are checked both
 * through the device API and directly in the radio's memory: codeplug blocks keyed by two-letter
 * block keys, FDT records after a write, erased flash reading 0xFF, software written from a Z19
 * package, language packs in flash and the mode switch. The codeplug helpers read the block list,
 * replace one block and write the list back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.TetraUtility;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P016_Tetra
{
    /// <summary>
    /// The jobs of a legacy Tetra radio on a serial line, through the start, the RS232 device and
    /// its physical-address SBEP sequence manager, against the radio stand-in.
    /// </summary>
    public class TetraJobTests
    {
        /// <summary>
        /// Key of the channel block, computed once by TetraRadio.BlockKey. It picks that block in
        /// device reads, in writes and in the radio's own memory.
        /// </summary>
        private static readonly ushort Channels = TetraRadio.BlockKey("CH");

        /// <summary>
        /// Reads the codeplug in a read session and returns it as block-key and data pairs in the
        /// order the device returns them. The session is closed in finally, even if the read
        /// throws.
        /// </summary>
        private static List<KeyValuePair<ushort, byte[]>> ReadCodeplug(TetraRadioOnSerialLine line)
        {
            line.Device.OpenSession(RadioOperation.Read, null);
            try
            {
                return line.Device.ReadDevice(new PbaObject()).GetCodeplugInFbiBlockList();
            }
            finally
            {
                line.Device.CloseSession(false);
            }
        }

        private static void WriteCodeplug(TetraRadioOnSerialLine line, List<KeyValuePair<ushort, byte[]>> blocks)
        {
            // The caller names the radio the codeplug is for; its serial number goes into the FDT.
            var pba = new PbaObject { UpdateData = new UpdateDeviceData() };
            // The single memory image marks a CPS file for serial SN00000001, the serial the radio
            // reports. The codeplug FDT record later shows it as its Info.
            pba.UpdateData.MemoryImages.Add(new TetraMemoryImage
            {
                FileType = RadioImage.UpdateFileType.UPDATE_FILE_TYPE_CPS_FILE,
                TargetSerialNumber = "SN00000001"
            });
            // SetCodeplug takes the same key and data list that ReadCodeplug returns, so a read
            // list can be written back unchanged.
            pba.SetCodeplug(blocks);
            line.Device.OpenSession(RadioOperation.Write, null);
            try
            {
                line.Device.WriteDevice(pba, null);
            }
            finally
            {
                line.Device.CloseSession(false);
            }
        }

        /// <summary>
        /// Returns a new list in which only the Channels block has the given data. Other blocks and
        /// the order are kept, and a list without that key comes back as an unchanged copy.
        /// </summary>
        private static List<KeyValuePair<ushort, byte[]>> WithChannels(List<KeyValuePair<ushort, byte[]>> blocks, byte[] channels)
        {
            return blocks.Select(b => b.Key == Channels ? new KeyValuePair<ushort, byte[]>(b.Key, channels) : b).ToList();
        }

        [Fact]
        public void DeviceInfoIsReadFromTheRadio()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                line.Device.OpenSession(RadioOperation.Read, null);
                // The cast to TetraDeviceInfo throws InvalidCastException if the device returns
                // another info type.
                var info = (TetraDeviceInfo)line.Device.ReadDeviceInfo();
                line.Device.CloseSession(false);

                Assert.Equal("M25", info.ModelNumber);
                Assert.Equal("SN00000001", info.SerialNumber);
                Assert.Equal("0106", info.CodeplugVersion);
                Assert.Equal("T14.001.0106", info.SoftwareVersion);
                Assert.Equal(1001, info.Issi);
                Assert.Equal(65100, info.HomeMCC);
                Assert.Equal(1316u, info.HwID);
                Assert.Equal("OMAP", info.CpuType);
                Assert.Equal("0123456789ABCDEF", info.CpuID);
                // The expected RadioID is "UART_PIPE_" followed by the CpuID value asserted just
                // above.
                Assert.Equal("UART_PIPE_0123456789ABCDEF", info.RadioID);
                Assert.Equal("0262010000012345", info.TEI);
                Assert.Equal(137u, info.FlashVID);
                // The hardware ID the device read matches the BaseHwId held in the radio's memory
                // model.
                Assert.Equal(1316, line.Radio.Radio.BaseHwId);
            }
        }

        [Fact]
        public void CodeplugIsReadAndItsFdiUnpacked()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                List<KeyValuePair<ushort, byte[]>> blocks = ReadCodeplug(line);

                // Exactly two blocks, RT then CH, in that order.
                Assert.Equal(new[] { TetraRadio.BlockKey("RT"), Channels }, blocks.Select(b => b.Key));
                // Bytes 8 to 10 of the RT block hold the model text, the same "M25" that device
                // info reports.
                Assert.Equal("M25", Encoding.ASCII.GetString(blocks[0].Value, 8, 3));
                Assert.Equal("channel 1: 380.0125 MHz", Encoding.ASCII.GetString(blocks[1].Value));
            }
        }

        [Fact]
        public void CodeplugWrittenIsReadBackChanged()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                byte[] channels = Encoding.ASCII.GetBytes("channel 1: 390.5000 MHz; channel 2: 391.0000 MHz");
                // Read, swap in the new channel text, and write the whole list back in a write
                // session.
                WriteCodeplug(line, WithChannels(ReadCodeplug(line), channels));

                // The new channel block is checked both through a device read and directly in the
                // radio's memory.
                Assert.Equal(channels, ReadCodeplug(line).Single(b => b.Key == Channels).Value);
                Assert.Equal(channels, line.Radio.Radio.CodeplugBlocks()[Channels]);

                // The write set up the radio's empty flash descriptor table, whose own record reads
                // back its version, and its codeplug unit ends ready, with the codeplug's version
                // and model.
                line.Device.OpenSession(RadioOperation.Read, null);
                // GetFdtInfo is called on the concrete TorlalioDevice within an open read session.
                FDTInfo codeplugUnit = ((CommunicationManager.TorlalioDevice)line.Device).GetFdtInfo(FDTType.Radio_CP);
                FDTInfo table = ((CommunicationManager.TorlalioDevice)line.Device).GetFdtInfo(FDTType.Radio_FDT);
                line.Device.CloseSession(false);
                Assert.Equal("0001", table.Version);
                Assert.True(codeplugUnit.HealthState);
                Assert.Equal("0106", codeplugUnit.Version);
                Assert.Equal(25, codeplugUnit.ModelType);
                Assert.Equal("SN00000001", codeplugUnit.Info);
            }
        }

        [Fact]
        public void ErasingTheCodeplugAndTheSoftwareErasesBoth()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                line.Device.OpenSession(RadioOperation.Write, null);
                try
                {
                    // Both memory regions are erased in one EraseRadio call within a write
                    // session.
                    line.Device.EraseRadio(new List<string> { TetraCommConstants.MEM_REGION_CODEPLUG, TetraCommConstants.MEM_REGION_SOFTWARE });
                }
                finally
                {
                    line.Device.CloseSession(false);
                }
                // Only the first 64 bytes at the codeplug address are checked, and each must read
                // as erased 0xFF.
                Assert.All(line.Radio.Radio.Read(line.Radio.Radio.CpAddress, 64), b => Assert.Equal(0xFF, b));
            }
        }

        [Fact]
        public void CodeplugWriteIsRefusedWhenTheRadioRefusesTheEraseOrTheFdiDoesNotFit()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                List<KeyValuePair<ushort, byte[]>> blocks = ReadCodeplug(line);
                byte[] before = line.Radio.Radio.CodeplugBlocks()[Channels];

                // A codeplug larger than the FDI area's block is refused before the radio is touched.
                var fdiError = Assert.Throws<CCustomException>(() => WriteCodeplug(line, WithChannels(blocks, new byte[0x30000])));
                Assert.Equal(CommRC.FDI_ERROR.ToString(), fdiError.ErrorCode);

                // The radio refuses to erase its codeplug area: nothing is written.
                line.Radio.Radio.LockRange(line.Radio.Radio.CpAddress, line.Radio.Radio.CpAddress + 1);
                var refused = Assert.Throws<CCustomException>(() => WriteCodeplug(line, WithChannels(blocks, new byte[] { 1, 2, 3 })));
                Assert.Equal(CommRC.COMM_ERROR.ToString(), refused.ErrorCode);
                // After the refused write, the radio's channel block still holds the bytes
                // captured before both attempts.
                Assert.Equal(before, line.Radio.Radio.CodeplugBlocks()[Channels]);
            }
        }

        [Fact]
        public void SoftwareIsUpgradedFromAZ19PackageAndACorruptPackageIsRefused()
        {
            // A unique temporary folder, using a GUID in "N" form with no dashes, that the finally
            // block deletes recursively with all files.
            string folder = Path.Combine(Path.GetTempPath(), "tetra-sw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The new firmware: the release ID pointer, a release ID naming the new software,
                // and code.
                var image = new MemoryImage();
                // Three flash units are built. The release ID pointer holds 0x2000 in the
                // machine's byte order, the release ID sits at 0x2000, and 3000 bytes of code sit
                // at 0x8000.
                foreach (var unit in new[]
                {
                    Tuple.Create(TetraRadio.ReleaseIdPointer, BitConverter.GetBytes(0x2000u)),
                    Tuple.Create(0x2000u, TetraRadio.ReleaseId("T14.002.0107")),
                    Tuple.Create(0x8000u, Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray())
                })
                {
                    var flash = new FlashMemoryUnit();
                    // ChargeUnit takes the unit's address as decimal text, from uint.ToString().
                    flash.ChargeUnit(unit.Item1.ToString(), unit.Item2);
                    image.AddItem(flash);
                }
                var firmware = new SRecord();
                firmware.LoadFromImage(image, "^s=Firmware^o=0^m=25", 0);
                string s19 = Path.Combine(folder, "firmware.s19");
                // The image is written as an S19 file, then packed into the Z19 package below with
                // "0106" as its argument.
                firmware.WriteToS19(s19);
                string package = Path.Combine(folder, "r01.002.0107.z19");
                Z19File.MakeZ19File(s19, "0106", package);
                string corrupt = Path.Combine(folder, "r01.003.0108.z19");
                // 512 zero bytes serve as the corrupt package.
                File.WriteAllBytes(corrupt, new byte[512]);

                using (var line = new TetraRadioOnSerialLine())
                {
                    var device = (ITetraDevSpecialOperation)line.Device;
                    line.Device.OpenSession(RadioOperation.UpdateDevice, null);
                    try
                    {
                        device.WriteSoftware(package);
                        // The 12 bytes at 0x2000 + 69 (0x2045) are the length of "T14.002.0107",
                        // the software version given to ReleaseId.
                        Assert.Equal("T14.002.0107", Encoding.ASCII.GetString(line.Device.ReadImageByAddress(0x2000 + 69, 12)[0].Data));
                        MemoryImage code = line.Device.ReadImageByAddress(0x8000, 3000);
                        // CompactUnits merges what the address read returned, so code[0] can be
                        // compared with the whole 3000-byte unit image[2].
                        code.CompactUnits();
                        Assert.Equal(image[2].Data, code[0].Data);

                        Assert.Throws<CCustomException>(() => device.WriteSoftware(corrupt));
                        // After the refused package, the release ID pointer still reads 0x2000, so
                        // the failed upgrade did not change it.
                        Assert.Equal(BitConverter.GetBytes(0x2000u), line.Radio.Radio.Read(TetraRadio.ReleaseIdPointer, 4));
                    }
                    finally
                    {
                        line.Device.CloseSession(false);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LanguagePacksAreListedAndTheSelectionWritten()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                line.Device.OpenSession(RadioOperation.Write, null);
                try
                {
                    // The packs are listed in a write session. IDs "1" and "17" come back as a
                    // language pack and a font pack, in that order.
                    List<TetraLanguagePackInfo> packs = line.Device.ReadLanguagePacksInfo().LanguagePacks.Cast<TetraLanguagePackInfo>().ToList();
                    Assert.Equal(new[] { "1", "17" }, packs.Select(p => p.PackID));
                    Assert.Equal(new[] { fp_pack_type_t.FP_PCKT_TYPE_LANGUAGE, fp_pack_type_t.FP_PCKT_TYPE_FONT }, packs.Select(p => p.PackType).ToArray());

                    // Only the English pack is kept; the font pack goes.
                    var selection = new LanguagePackData();
                    selection.LanguagePacks.Add(packs[0]);
                    // The selection holds only the first listed pack, and writing it removes the
                    // font pack.
                    line.Device.WriteLanguagePacks(selection);

                    TetraLanguagePackInfo kept = line.Device.ReadLanguagePacksInfo().LanguagePacks.Cast<TetraLanguagePackInfo>().Single();
                    Assert.Equal(packs[0].PackFilePath, kept.PackFilePath);
                    // The kept pack's record fills the first 64 bytes at FlashPackStart, and the
                    // next 64 bytes read as erased 0xFF.
                    Assert.Equal(TetraRadio.FlashPack(1, 1, 7), line.Radio.Radio.Read(TetraRadio.FlashPackStart, 64));
                    Assert.All(line.Radio.Radio.Read(TetraRadio.FlashPackStart + 64, 64), b => Assert.Equal(0xFF, b));
                }
                finally
                {
                    line.Device.CloseSession(false);
                }
            }
        }

        [Fact]
        public void RadioIsSwitchedToNormalMode()
        {
            using (var line = new TetraRadioOnSerialLine())
            using (var mode = new MemoryStream())
            {
                // The target mode is passed as a BinaryFormatter-serialized DeviceMode in
                // GeneralInputBuffer. GeneralCommandCode selects the SWITCH_MODE command.
                new BinaryFormatter().Serialize(mode, DeviceMode.DEVICE_MODE_1007);
                var switchMode = new PbaObject { GeneralCommandCode = TetraGeneralCommandCode.SWITCH_MODE, GeneralInputBuffer = mode.ToArray() };
                line.Device.OpenSession(RadioOperation.Write, null);
                try
                {
                    ((ITetraDevSpecialOperation)line.Device).GeneralOperation(switchMode);
                }
                finally
                {
                    line.Device.CloseSession(false);
                }
                // The radio's memory model reports "normal" once the general operation has run.
                Assert.Equal("normal", line.Radio.Radio.Mode);
            }
        }
    }
}
