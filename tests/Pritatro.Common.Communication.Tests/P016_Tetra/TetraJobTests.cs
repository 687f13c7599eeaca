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
        private static readonly ushort Channels = TetraRadio.BlockKey("CH");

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
            var pba = new PbaObject { UpdateData = new UpdateDeviceData() };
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
                Assert.Equal("UART_PIPE_0123456789ABCDEF", info.RadioID);
                Assert.Equal("0262010000012345", info.TEI);
                Assert.Equal(137u, info.FlashVID);
                Assert.Equal(1316, line.Radio.Radio.BaseHwId);
            }
        }

        [Fact]
        public void CodeplugIsReadAndItsFdiUnpacked()
        {
            using (var line = new TetraRadioOnSerialLine())
            {
                List<KeyValuePair<ushort, byte[]>> blocks = ReadCodeplug(line);

                Assert.Equal(new[] { TetraRadio.BlockKey("RT"), Channels }, blocks.Select(b => b.Key));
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
                WriteCodeplug(line, WithChannels(ReadCodeplug(line), channels));

                Assert.Equal(channels, ReadCodeplug(line).Single(b => b.Key == Channels).Value);
                Assert.Equal(channels, line.Radio.Radio.CodeplugBlocks()[Channels]);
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
                Assert.Equal(before, line.Radio.Radio.CodeplugBlocks()[Channels]);
            }
        }
    }
}
