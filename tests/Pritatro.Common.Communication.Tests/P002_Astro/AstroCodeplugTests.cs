/*
 * Tests Astro codeplug writes and reads on the wired XCMP device from AstroStart: round trips,
 * version rules, re-keying of passwords, and refusals. Codeplug builds a two-item codeplug whose
 * first item starts with a chosen byte, so a read can be checked by that byte alone; the other
 * test classes reuse it. Write and Read each open their own session, run one job and close it.
 * Both also check that the ID returned by OpenSession comes back as the archive's
 * ArchiveSessionID. Field cuts a slice of one ISH item out as hex, so stored passwords can be
 * decrypted with AESCryptography.
 */
using System;
using System.Linq;
using authAES;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.Communication.Rcmp;
using Pritatro.Common.Parameters;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P002_Astro
{
    public class AstroCodeplugTests
    {
        /// <summary>
        /// Internal so the other Astro and AMP test classes can reuse it; only the version and the
        /// first data byte vary, e.g. Codeplug("R02.00.00", 1) gives a first item of { 1, 2, 3, 4
        /// }.
        /// </summary>
        internal static PbaObject Codeplug(string version, byte first)
        {
            var items = new IshItemCollection();
            // In every AddItem call in this file the fourth argument equals the length of the data
            // array: 4 here, 3 on the next line.
            items.AddItem(0xD0, 0x0120, 1, 4, new byte[] { first, 2, 3, 4 });
            items.AddItem(0xD2, 0x0121, 7, 3, new byte[] { 9, 8, 7 });
            var pba = new PbaObject();
            pba.SetCodeplug(items);
            // Set after SetCodeplug; the writes compare this version with the radio's
            // codeplugVersion setting.
            pba.CodeplugData.CPVersion = version;
            return pba;
        }

        private static byte[] FirstItem(PbaObject pba)
        {
            // Takes the first item in collection order, which for Codeplug is the item holding the
            // chosen first byte.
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
                // With File storage, AstroCreatorTests shows that a wired Astro device gets an
                // AstroFileSeqManager.
                astro.Device.DeviceInfo.RadioStorage = RadioStorage.File;

                Write(astro.Device, Codeplug("R02.00.00", 1));
                PbaObject read = Read(astro.Device);
                Assert.Equal("R02.00.00", read.CodeplugData.CPVersion);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, FirstItem(read));
                // The read returns exactly the two items Codeplug built, with none added.
                Assert.Equal(2, read.GetCodeplugInIshItemCollection().Count);

                // A second write, of the older minor version R01.05.00 to an R02.00.00 radio, is
                // accepted and replaces the first codeplug, as the 0x41 read back shows.
                Write(astro.Device, Codeplug("R01.05.00", 0x41));
                Assert.Equal(new byte[] { 0x41, 2, 3, 4 }, FirstItem(Read(astro.Device)));
            }
        }

        [Fact]
        public void ACodeplugOfAnOlderMajorVersionGoesToARadioOfANewerOne()
        {
            // The radio is at major version 10 and the codeplug at 09: an older major is accepted,
            // unlike the newer minor refused in the busy-radio test.
            using (var astro = new AstroStart("codeplugVersion=10.00.00"))
            {
                astro.Device.DeviceInfo.RadioStorage = RadioStorage.File;
                Write(astro.Device, Codeplug("09.00.00", 3));
                Assert.Equal(3, FirstItem(Read(astro.Device))[0]);
            }
        }

        /// <summary>
        /// The hex of a field of an ISH item of the codeplug.
        /// </summary>
        private static string Field(PbaObject pba, int ishType, int offset, int length)
        {
            // Single fails unless exactly one item of that ISH type exists; offset 1 and length
            // 48, for instance, hex-encode bytes 1 to 48 of the PIN item.
            return AESCryptography.HEXString(pba.GetCodeplugInIshItemCollection().Single(i => i.Key.IshType == ishType).Value.Data.Skip(offset).Take(length).ToArray());
        }

        [Fact]
        public void PasswordsGoToTheRadioUnderItsEsnKeyAndComeBackUnderTheDefaultKey()
        {
            // The esn setting is the key the passwords are expected under on the radio; its 16 hex
            // digits become the 8-byte esnKey below.
            using (var astro = new AstroStart("codeplugVersion=R02.00.00", "esn=1122334455667788"))
            {
                astro.Device.DeviceInfo.RadioStorage = RadioStorage.File;
                byte[] esnKey = AESCryptography.HexString2Bytes("1122334455667788");
                PbaObject pba = Codeplug("R02.00.00", 1);
                var items = pba.GetCodeplugInIshItemCollection();
                // The encrypt-password flag, the PIN (48 bytes from byte 1) and one Wi-Fi network
                // (a 64-byte password from byte 19; entry size in bytes 1-2, count in bytes 11-12).
                items.AddItem(0xD0, 903, 0, 4, new byte[] { 0, 1, 0, 0 });
                // pin is 51 bytes so the 48-byte ciphertext fits at bytes 1 to 48; wifi is 85
                // bytes so the 64-byte password fits at bytes 19 to 82.
                byte[] pin = new byte[51], wifi = new byte[85];
                // The PIN starts out under the default key; Array.Copy throws unless the decoded
                // ciphertext has at least 48 bytes.
                Array.Copy(AESCryptography.HexString2Bytes(AESCryptography.AESEncryptWithDefKey("1234")), 0, pin, 1, 48);
                // The Wi-Fi password uses the _Ex form with the default key and the arguments 0
                // and 4, the same pair used to decrypt it below.
                Array.Copy(AESCryptography.HexString2Bytes(AESCryptography.AESEncrypt_Ex("wpa-secret", AESCryptography.CIPHER_DEF_KEY, 0, 4)), 0, wifi, 19, 64);
                // Entry size 99 goes into the second byte of bytes 1-2, and count 1 into the
                // second byte of bytes 11-12, following the layout described above.
                wifi[2] = 99;
                wifi[12] = 1;
                items.AddItem(0xD0, 1150, 0, pin.Length, pin);
                items.AddItem(0xD0, 1160, 0, wifi.Length, wifi);
                // Puts the extended collection back into pba, so the write carries the three
                // password items.
                pba.SetCodeplug(items);

                Write(astro.Device, pba);
                // Reads the raw file the radio holds at /1_2_1.cmp, bypassing the read path, to
                // see exactly what was sent.
                PbaObject onRadio = new Pritatro.Common.Communication.CommonFile.PartitionCommonFile(true).Deserialize(astro.Radio.Xcmp.File("/1_2_1.cmp"));
                // On the radio the PIN sits under the ESN key, so the write re-encrypted it away
                // from the default key.
                Assert.Equal("1234", AESCryptography.AESDecrypt(Field(onRadio, 1150, 1, 48), esnKey));
                Assert.Equal("wpa-secret", AESCryptography.AESDecrypt_Ex(Field(onRadio, 1160, 19, 64), esnKey, 0, 4));

                // The normal read path returns both passwords under the default key again.
                PbaObject read = Read(astro.Device);
                Assert.Equal("1234", AESCryptography.AESDecryptWithDefKey(Field(read, 1150, 1, 48)));
                Assert.Equal("wpa-secret", AESCryptography.AESDecrypt_Ex(Field(read, 1160, 19, 64), AESCryptography.CIPHER_DEF_KEY, 0, 4));
            }
        }

        [Fact]
        public void ABusyRadioRefusesTheSessionANewerCodeplugIsRefusedAndArchiveSessionsFallBackOnARadioWithoutThem()
        {
            using (var astro = new AstroStart("codeplugVersion=R02.00.00", "archiveSessions=false"))
            {
                astro.Device.DeviceInfo.RadioStorage = RadioStorage.File;
                // While Busy is set, opening a session fails with EnterProgramModeRespondError;
                // clearing it lets the next open succeed.
                astro.Radio.Xcmp.Busy = true;
                var busy = Assert.Throws<CommonCommunicationException>(() => astro.Device.OpenSession(RadioOperation.Write, new SessionParameter(0, true)));
                Assert.Equal((int)CommonCommunicationErrorCode.EnterProgramModeRespondError, busy.ErrorCode);
                astro.Radio.Xcmp.Busy = false;

                // Unlike the other tests, this session is opened with true in SessionParameter, on
                // a radio set to archiveSessions=false.
                astro.Device.OpenSession(RadioOperation.Write, new SessionParameter(0, true));
                // R02.10.00 is newer than the radio's R02.00.00, so the write fails with
                // CODEPLUG_VERSION_MISMATCH; the session stays usable and the next write, at the
                // matching version, succeeds.
                var newer = Assert.Throws<CommonCommunicationException>(() => astro.Device.WriteDevice(Codeplug("R02.10.00", 1), null));
                Assert.Equal((int)CommonCommunicationErrorCode.CODEPLUG_VERSION_MISMATCH, newer.ErrorCode);
                astro.Device.WriteDevice(Codeplug("R02.00.00", 7), null);
                astro.Device.CloseSession(false);
                // The radio refused the archive open and commit; the plain ones took their place.
                Assert.Equal(new ushort[] { (ushort)XcmpSessionOperationType.XccpFuncSessionOpenDownload, (ushort)XcmpSessionOperationType.XccpFuncSessionCloseDownload },
                    astro.Radio.Xcmp.SessionActions);
                // Despite the fallback, the codeplug written with first byte 7 is the one read
                // back.
                Assert.Equal(7, FirstItem(Read(astro.Device))[0]);

                // So did the firmware update's archive session and its deploy.
                astro.Radio.Xcmp.SessionActions.Clear();
                astro.Device.OpenSession(RadioOperation.UpdateDevice, new SessionParameter(0, true));
                astro.Device.CloseSession(false);
                // Because SessionActions was cleared just before, only the update session's two
                // component-session actions are compared, in this order.
                Assert.Equal(new[] { XcmpComponentSession.GENERIC_SCOPE_BUILDING_FROM_ORIGINAL, XcmpComponentSession.LOAD_PENDING_SESSION }, astro.Radio.Xcmp.SessionActions);
            }
        }
    }
}
