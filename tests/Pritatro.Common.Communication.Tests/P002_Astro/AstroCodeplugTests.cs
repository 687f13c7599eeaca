using System;
using System.Linq;
using authAES;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Tests.P010_IshHandler;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AstroCodeplugTests
    {
        internal static PbaObject Codeplug(string version, byte first)
        {
            var items = new IshItemCollection();
            items.AddItem(0xD0, 0x0120, 1, 4, new byte[] { first, 2, 3, 4 });
            items.AddItem(0xD2, 0x0121, 7, 3, new byte[] { 9, 8, 7 });
            var pba = new PbaObject();
            pba.SetCodeplug(items);
            pba.CodeplugData.CPVersion = version;
            return pba;
        }

        private static PbaObject Write(AstroFileSeqManager manager, PbaObject pba)
        {
            manager.OpenSession(5, RadioOperation.Write);
            PbaObject archive = manager.WriteDevice(pba, 5, null, false);
            manager.CloseSession(5, RadioOperation.Write, false);
            return archive;
        }

        private static PbaObject Read(AstroFileSeqManager manager)
        {
            manager.OpenSession(6, RadioOperation.Read);
            PbaObject read = manager.ReadDevice(null, 6);
            manager.CloseSession(6, RadioOperation.Read, false);
            return read;
        }

        private static byte[] FirstItem(PbaObject pba)
        {
            return pba.GetCodeplugInIshItemCollection().First().Value.Data;
        }

        /// <summary>
        /// A write session on the device, the codeplug written through it; the archive it returns.
        /// </summary>
        private static PbaObject Write(TorlalioDevice device, PbaObject pba)
        {
            ushort session = device.OpenSession(RadioOperation.Write, new SessionParameter(0, false));
            PbaObject archive = device.WriteDevice(pba, null);
            Assert.Equal(session, archive.CodeplugData.ArchiveSessionID);
            device.CloseSession(false);
            return archive;
        }

        private static PbaObject Read(TorlalioDevice device)
        {
            ushort session = device.OpenSession(RadioOperation.Read, new SessionParameter(0, false));
            PbaObject read = device.ReadDevice(null);
            Assert.Equal(session, read.CodeplugData.ArchiveSessionID);
            device.CloseSession(false);
            return read;
        }

        [Fact]
        public void ACodeplugIsWrittenReadBackAndChangedThroughTheStart()
        {
            using (var astro = new AstroStart("codeplugVersion=R02.00.00"))
            {
                astro.Device.DeviceInfo.RadioStorage = RadioStorage.File;

                Write(astro.Device, Codeplug("R02.00.00", 1));
                PbaObject read = Read(astro.Device);
                Assert.Equal("R02.00.00", read.CodeplugData.CPVersion);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, FirstItem(read));
                Assert.Equal(2, read.GetCodeplugInIshItemCollection().Count);

                Write(astro.Device, Codeplug("R01.05.00", 0x41));
                Assert.Equal(new byte[] { 0x41, 2, 3, 4 }, FirstItem(Read(astro.Device)));
            }
        }

        private static string Pin(PbaObject pba)
        {
            byte[] item = pba.GetCodeplugInIshItemCollection().Single(i => i.Key.IshType == 1150).Value.Data;
            return AESCryptography.HEXString(item.Skip(1).Take(48).ToArray());
        }

        [Fact]
        public void ThePinGoesToTheRadioUnderItsEsnKeyAndComesBackUnderTheDefaultKey()
        {
            using (var link = new RadioLink(1400, "codeplugVersion=R02.00.00", "esn=1122334455667788"))
            {
                var manager = new AstroFileSeqManager(link.Executor, new SessionParameter(0, false));
                PbaObject pba = Codeplug("R02.00.00", 1);
                var items = pba.GetCodeplugInIshItemCollection();
                items.AddItem(0xD0, 903, 0, 4, new byte[] { 0, 1, 0, 0 });
                byte[] pin = new byte[51];
                Array.Copy(AESCryptography.HexString2Bytes(AESCryptography.AESEncryptWithDefKey("1234")), 0, pin, 1, 48);
                items.AddItem(0xD0, 1150, 0, pin.Length, pin);
                pba.SetCodeplug(items);

                Write(manager, pba);
                PbaObject onRadio = new Pritatro.Common.Communication.CommonFile.PartitionCommonFile(true).Deserialize(link.IO.FileRead(0, "/1_2_1.cmp").ToArray());
                Assert.Equal("1234", AESCryptography.AESDecrypt(Pin(onRadio), AESCryptography.HexString2Bytes("1122334455667788")));
                Assert.Equal("1234", AESCryptography.AESDecryptWithDefKey(Pin(Read(manager))));
            }
        }

        [Fact]
        public void ACodeplugNewerThanTheRadioIsRefusedAndAnArchiveSessionFallsBackOnARadioWithoutOne()
        {
            using (var link = new RadioLink(1400, "codeplugVersion=R02.00.00", "archiveSessions=false"))
            {
                var manager = new AstroFileSeqManager(link.Executor, new SessionParameter(0, true));

                var newer = Assert.Throws<CommonCommunicationException>(() => manager.WriteDevice(Codeplug("R02.10.00", 1), 5, null, false));
                Assert.Equal((int)CommonCommunicationErrorCode.CODEPLUG_VERSION_MISMATCH, newer.ErrorCode);

                Write(manager, Codeplug("R02.00.00", 7));
                // The radio refused the archive open and commit; the plain ones took their place.
                Assert.Equal(new ushort[] { (ushort)XcmpSessionOperationType.XccpFuncSessionOpenDownload, (ushort)XcmpSessionOperationType.XccpFuncSessionCloseDownload },
                    link.Radio.Xcmp.SessionActions);
                Assert.Equal(7, FirstItem(Read(manager))[0]);
            }
        }
    }
}
