using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.SequenceManager;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P011_Pcr
{
    /// <summary>
    /// Firmware updates through the update-file sequencer (no creator builds it on its own), over
    /// the TCP pipe the start builds, the RCMP executor and the radio stand-in.
    /// </summary>
    public class PcrUpdateTests
    {
        /// <summary>
        /// Gives uppercase hex with the dashes of BitConverter removed, the form the update file
        /// uses for payloads and checksums; for example {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", string.Empty);
        }

        /// <summary>
        /// Uses the same hex form as Hex, so the result can be compared directly with the
        /// MD5_CheckSUM attributes UpdateFile writes.
        /// </summary>
        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return Hex(md5.ComputeHash(data));
            }
        }

        /// <summary>
        /// nandChecksum, when given, replaces only the computed NAND checksum, so a caller can
        /// write a file whose first payload fails its check while the FTL and file payloads keep
        /// their true checksums. The caller must delete the returned temp file.
        /// </summary>
        internal static string UpdateFile(byte[] nand, byte[] ftl, byte[] file, string nandChecksum = null)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<root>"
                + "<Partition Type=\"RawNAND\"><Payload ID=\"0x05\" Start_ID=\"0x10\" End_ID=\"0x1F\" OptionFlags=\"0x1\" MD5_CheckSUM=\"" + (nandChecksum ?? Md5(nand)) + "\">" + Hex(nand) + "</Payload></Partition>"
                + "<Partition Type=\"FTL\"><Payload ID=\"0x06\" Start_ID=\"0x0\" End_ID=\"0x3\" OptionFlags=\"0x0\" MD5_CheckSUM=\"" + Md5(ftl) + "\">" + Hex(ftl) + "</Payload></Partition>"
                + "<Partition Type=\"FileSystem\"><Payload ID=\"0x1\" Path=\"/opt/pcr/rel/app.bin\" OptionFlags=\"0x0\" MD5_CheckSUM=\"" + Md5(file) + "\">" + Hex(file) + "</Payload></Partition>"
                + "</root>");
            return path;
        }

        internal static PbaObject Update(string updateFile)
        {
            // PreUpdateData is created but left empty; the update file goes in as the only memory
            // image of UpdateData.
            var pba = new PbaObject { UpdateData = new UpdateDeviceData(), PreUpdateData = new UpdateDeviceData() };
            pba.UpdateData.MemoryImages.Add(new PcrFileSystemMemoryImage { FilePath = updateFile, FileType = RadioImage.UpdateFileType.FsFile });
            return pba;
        }

        [Fact]
        public void AnUpdateFileIsWrittenToNandFtlAndFilesAndABadChecksumStopsIt()
        {
            // The 2500 bytes are two and a half times the 1000-byte MaxDataTransferSize set below.
            // Their values wrap as bytes, so i = 100 gives 300 - 256 = 44.
            byte[] nand = Enumerable.Range(0, 2500).Select(i => (byte)(i * 3)).ToArray();
            byte[] ftl = { 1, 2, 3, 4 }, file = { 9, 8, 7 };
            // bad uses the FTL payload's MD5 as the NAND checksum, which does not match the NAND
            // data.
            string good = UpdateFile(nand, ftl, file), bad = UpdateFile(nand, ftl, file, Md5(ftl));
            using (var pcr = PcrStart.Wired(WorkMode.PermanentMode))
            {
                StandInRadio radio = pcr.Radio;
                ICommunicationPipe pipe = pcr.Pipe(ConnectionType.RNDIS);
                pipe.OpenPort(3000);
                try
                {
                    var executor = new PcrRcmpMessageExecutor(pipe, 5000);
                    var io = new IOController(executor, 1000, true) { MaxDataTransferSize = 1000 };
                    var sequencer = new PcrDeviceUpdateFileSequencer(executor, 1000, io, new CommonIshHandler(executor, 1000));

                    sequencer.UpdateDevice(Update(good), 1, false);
                    // The key carries the NAND payload's ID 0x05 and its Start_ID 0x10 to End_ID
                    // 0x1F from the update file.
                    Assert.Equal(nand, radio.Xcmp.Images["nand:5:10-1F"]);
                    Assert.Equal(ftl, radio.Xcmp.Images["ftl:6:0-3"]);
                    Assert.Equal(file, io.FileRead(1, "/opt/pcr/rel/app.bin").ToArray());
                    // After a successful update the radio must have left program mode.
                    Assert.False(radio.Xcmp.InProgramMode);

                    var rejected = Assert.Throws<CommonCommunicationException>(() => sequencer.UpdateDevice(Update(bad), 2, false));
                    // The error code names raw firmware, which matches the NAND partition whose
                    // checksum was spoiled.
                    Assert.Equal((int)CommonCommunicationErrorCode.UpdateFileMD5CheckFailureRawFirmware, rejected.ErrorCode);
                }
                finally
                {
                    // This runs even when an assertion fails, so the port is closed and both temp
                    // files are deleted before the using block disposes the start.
                    pipe.ClosePort();
                    File.Delete(good);
                    File.Delete(bad);
                }
            }
        }
    }
}
