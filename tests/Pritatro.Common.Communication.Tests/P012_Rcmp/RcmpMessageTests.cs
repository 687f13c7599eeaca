/*
 * Checks single RCMP and XCMP messages with no pipe involved. Build runs a message's
 * BuildCommandMessage into a 512-byte buffer and keeps only the bytes it reports as written.
 * Decode hands a whole reply to DecodeReplyMessage. Hex turns space-separated hex pairs into the
 * bytes the frames are compared with. Each test builds the request frame a message sends, decodes
 * a reply into its fields, and covers ISH items, version and serial queries, file transfers,
 * language packs, module info, sessions and error replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.Rcmp;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P012_Rcmp
{
    public class RcmpMessageTests
    {
        /// <summary>
        /// Empty entries are dropped, so extra spaces do no harm; each pair is parsed in base 16,
        /// so "0A FF" gives {10, 255}.
        /// </summary>
        internal static byte[] Hex(string hex)
        {
            return hex.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        /// <summary>
        /// The return value of BuildCommandMessage is taken as the frame length.
        /// </summary>
        internal static byte[] Build(RcmpBaseMessage message)
        {
            var buffer = new byte[512];
            return buffer.Take(message.BuildCommandMessage(buffer)).ToArray();
        }

        internal static void Decode(RcmpBaseMessage message, byte[] reply)
        {
            message.DecodeReplyMessage(reply, 0, reply.Length);
        }

        [Fact]
        public void IshItemsAreReadAndWrittenInTheirFrames()
        {
            // The two 16-bit arguments appear in the frame big-endian: 0x0203 as 02 03 and 0x0405
            // as 04 05.
            var read = new RcmpReadIshItem(1, 0x0203, 0x0405, 4, 0);
            Assert.Equal(Hex("01 01 01 02 03 04 05 00 04 00 00"), Build(read));
            Decode(read, Hex("81 01 00 01 02 03 04 05 00 04 00 00 00 0A AA BB CC DD"));
            Assert.Equal(RcmpReplyResult.Success, read.ReplyResult);
            // ItemSize reports 10, taken from the reply, while Data holds only the four bytes the
            // reply returned.
            Assert.Equal(10, read.ItemSize);
            Assert.Equal(Hex("AA BB CC DD"), read.Data);

            // A dual write goes to the next partition.
            var write = new RcmpWriteIshItem(1, 0x0203, 0x0405, 2, 0, 2, Hex("11 22"), true);
            Assert.Equal(Hex("01 03 02 02 03 04 05 00 02 00 00 00 02 11 22"), Build(write));
            // MaxMessageSize is 16, one more than the 15-byte frame built above.
            Assert.Equal(16, write.MaxMessageSize);
            Decode(write, Hex("81 03 07"));
            // This three-byte reply carries only a result, which decodes as Pending without
            // raising.
            Assert.Equal(RcmpReplyResult.Pending, write.ReplyResult);
        }

        [Fact]
        public void VersionAndIdentityQueriesDecodeTheirReplies()
        {
            // The callers' type names reach the accessors that check the message's own names.
            var platform = new RcmpVersionInformation(VersionInfoType.PlatformType);
            Assert.Equal(Hex("00 0F 44"), Build(platform));
            Decode(platform, Hex("80 0F 00 05"));
            Assert.Equal(FlashSizeType.FlashSize32M, platform.FlashSizeType);

            var dsp = new RcmpVersionInformation(VersionInfoType.DSPCapability);
            Decode(dsp, Hex("80 0F 00 01"));
            Assert.True(dsp.IsDspCapabilityEnabled);
            // Reading the flash size from a DSP-capability reply throws, because each accessor
            // belongs to one info type.
            Assert.Throws<NotSupportedException>(() => dsp.FlashSizeType);

            var fpga = new RcmpVersionInformation(VersionInfoType.FpgaWirelineFactoryVersion);
            // The FPGA version is the last two reply bytes written as uppercase hex, "01A2".
            Decode(fpga, Hex("80 0F 00 00 00 00 00 00 00 00 00 01 A2"));
            Assert.Equal("01A2", fpga.FPGAVersionInformation);

            var host = new RcmpVersionInformation(VersionInfoType.HostVersion);
            // The host version arrives as ASCII text after the three header bytes.
            Decode(host, Hex("80 0F 00").Concat(Encoding.ASCII.GetBytes("R01.02")).ToArray());
            Assert.Equal("R01.02", host.VersionInformation);

            var applet = new RcmpBigEndianHexVersionInformation(VersionInfoType.OSPApplet);
            Decode(applet, Hex("80 0F 00 12 34"));
            // The bytes 12 34 are read big-endian as 0x1234.
            Assert.Equal(0x1234, applet.VersionInformation);

            // The cast selects the string constructor; a read needs no serial number.
            var serial = new RcmpReadWriteSerialNumber(SerialNumberOperationType.ReadDeviceSerialNumber, (string)null);
            Assert.Equal(Hex("00 11 00"), Build(serial));
            Decode(serial, Hex("80 11 00 31 32 33"));
            Assert.Equal(Encoding.ASCII.GetBytes("123"), serial.SerialRawBytes);
            // A write operation must carry the serial number.
            Assert.Throws<ArgumentException>(() => Build(new RcmpReadWriteSerialNumber(SerialNumberOperationType.WriteMacAddress, (string)null)));
        }

        [Fact]
        public void FileAccessAndTransferDataCarryTheFileFields()
        {
            // uint.MaxValue appears in the frame as FF FF FF FF, and the path "/cp" as its ASCII
            // bytes followed by a zero.
            var open = new XcmpFileAccess(2, (byte)XcmpFileAccess.TransferType.Read, 0, 0, uint.MaxValue, 3, "/cp");
            Assert.Equal(Hex("04 45 00 00 02 00 00 00 00 FF FF FF FF 00 00 00 00 00 04 2F 63 70 00"), Build(open));
            Decode(open, Hex("84 45 00 00 00 02 00 00 00 00 00 00 01 23 00 00 00 00 00 00"));
            // FileSize is 0x123, read from the 01 23 in the reply.
            Assert.Equal(0x123u, open.FileSize);

            var chunk = new XcmpTransferData(1, (byte)XcmpTransferData.DataType.File, 4, null);
            Assert.Equal(Hex("04 46 03 00 01 00 04"), Build(chunk));
            // The last chunk comes with TransferComplete and is still taken.
            Decode(chunk, Hex("84 46 0D 03 00 01 00 04 DE AD BE EF"));
            Assert.Equal(RcmpReplyResult.TransferComplete, chunk.ReplyResult);
            Assert.Equal(Hex("DE AD BE EF"), chunk.Data);
        }

        [Fact]
        public void LanguagePackMessagesCarryPackIdsAndTtsLists()
        {
            // The pack id "EN" goes out as 16-bit characters, 00 45 00 4E, in a zero-padded field.
            var start = new XcmpWriteLanguagePack(LanguagePackControlOperation.START_ADD_LANGUAGE_PACK, "EN", null, true);
            Assert.Equal(Hex("00 2B 00 00 45 00 4E 00 00 00 00 00 00 00 00 00 00 00 00 00 00"), Build(start));

            var info = new XcmpReadLanguagePackInfo(ReadLanguagePackInfoOperation.TTSLTO);
            Assert.Equal(Hex("00 2A 03"), Build(info));
            // The reply is built in pieces: a fixed header, then fixed-width UCS-2 fields from
            // Ucs2, with a width byte (06, 8) in front of the speaker and name fields.
            var reply = new List<byte>(Hex("80 2A 00 00 00 10 00 01 00"));
            reply.AddRange(Ucs2("TTS1", 16));
            reply.AddRange(Hex("00 00 00 02 00 00 00 03 00 00 01 00"));
            reply.AddRange(Ucs2("en-US", 12));
            reply.AddRange(Hex("01 06"));
            reply.AddRange(Ucs2("Amy", 6));
            reply.Add(8);
            // "Voice" needs 10 bytes but gets an 8-byte field, so only "Voic" arrives, which the
            // Name assertion checks.
            reply.AddRange(Ucs2("Voice", 8));
            Decode(info, reply.ToArray());

            Assert.Equal(0x1000u, info.AvailableSpace);
            LanguagePackInfo pack = info.LanguagePackInfo.Single();
            Assert.Equal("TTS1", pack.PackID);
            Assert.Equal(2u, pack.MajorVersion);
            Assert.Equal(0x100u, pack.Size);
            Assert.Equal("en-US", pack.TTSLanguageCode);
            Assert.Equal("Amy", pack.TTSSpeakerName);
            Assert.Equal("Voic", pack.Name);
        }

        /// <summary>
        /// Writes big-endian UTF-16 cut or zero-padded to width bytes. For example, "Amy" fills 6
        /// bytes exactly, while "Voice" in 8 bytes loses its last character.
        /// </summary>
        private static byte[] Ucs2(string text, int width)
        {
            var field = new byte[width];
            byte[] bytes = Encoding.BigEndianUnicode.GetBytes(text);
            Array.Copy(bytes, field, Math.Min(width, bytes.Length));
            return field;
        }

        [Fact]
        public void ModuleInfoAndSessionRepliesAreSplitIntoTheirFields()
        {
            var module = new XcmpModuleInfo(XcmpModuleInfo.FunctionType.ExecuteOperationTypeWrite, XcmpModuleInfo.ModuleID.Ethernet,
                XcmpModuleInfo.DataType.MacAddressForEth, 1, new byte[] { 0 });
            Assert.Equal(Hex("04 61 00 01 09 01 00"), Build(module));
            Decode(module, Hex("84 61 00 00 01 09 0E 01 AA BB CC DD EE FF 02 11 22 33 44 55 66"));
            // Each MAC address is the six bytes after its port byte, written as dash-separated
            // uppercase hex.
            Assert.Equal("AA-BB-CC-DD-EE-FF", module.MacAddressPort1);
            Assert.Equal("11-22-33-44-55-66", module.MacAddressPort2);

            // The programming status travels as a 16-bit word after the session ID.
            var status = new XcmpComponentSession((ushort)XcmpComponentSession.Actions.ProgrammingIndicator, 7, 3);
            // Each of the three constructor arguments takes two bytes, big-endian, in the request.
            Assert.Equal(Hex("01 0F 08 00 00 07 00 03"), Build(status));
            Decode(status, Hex("81 0F 00 08 00 00 07"));
            // CompletedActions is 0x0800, from the 08 00 right after the result byte.
            Assert.Equal(0x0800, status.CompletedActions);
            Assert.Equal(7, status.ReplySessionId);
        }

        [Fact]
        public void ErrorRepliesAndShortBuffersAreReported()
        {
            var reset = new RcmpRadioReset();
            // A two-byte reply raises MessageTooShort; a full reply whose opcode byte differs from
            // the reset's raises UnexpectedOpcode.
            Assert.Equal((int)CommonCommunicationErrorCode.MessageTooShort,
                Assert.Throws<CommonCommunicationException>(() => Decode(reset, Hex("80 0D"))).ErrorCode);
            Assert.Equal((int)CommonCommunicationErrorCode.UnexpectedOpcode,
                Assert.Throws<CommonCommunicationException>(() => Decode(reset, Hex("80 0E 00"))).ErrorCode);

            // An error result leaves the payload undecoded.
            var host = new RcmpVersionInformation(VersionInfoType.HostVersion);
            Decode(host, Hex("80 0F 03 41"));
            Assert.Equal(RcmpReplyResult.ParameterError, host.ReplyResult);
            // VersionInformation stays null because the byte after the error result is not
            // decoded.
            Assert.Null(host.VersionInformation);

            var write = new RcmpWriteIshItem(0, 1, 1, 4, 0, 4, Hex("01 02 03 04"), false);
            // A 10-byte buffer cannot hold this write frame, and building into it reports
            // BufferTooSmall.
            Assert.Equal((int)CommonCommunicationErrorCode.BufferTooSmall,
                Assert.Throws<CommonCommunicationException>(() => write.BuildCommandMessage(new byte[10], 0)).ErrorCode);

            // The security replies carry the fatal reply flag, not the plain reply flag.
            var key = new RcmpReadRadioKey();
            Assert.Throws<CommonCommunicationException>(() => Decode(key, Hex("82 09 00")));
            // The 32 key bytes count up from 1, so the last one is 32.
            Decode(key, Hex("C2 09 00").Concat(Enumerable.Range(1, 32).Select(i => (byte)i)).ToArray());
            Assert.Equal(32, key.RadioKey.Length);
            Assert.Equal(32, key.RadioKey[31]);
        }
    }
}
