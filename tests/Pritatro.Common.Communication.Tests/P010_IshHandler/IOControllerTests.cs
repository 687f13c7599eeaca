/*
 * Drives IOController over a RadioLink with packet sizes of 256 or 512 bytes, and also drives a
 * minimal CpsFileSequenceManagerBase subclass built on it. The tests cover radio identity queries,
 * file writes, listings, reads and deletes, language packs, and the sequence manager's handling of
 * local files kept encrypted with EnDecryptStreamHelper. Failures are checked through ErrorOf, by
 * the ErrorCode of the CommonCommunicationException each call throws. Each test deletes the
 * temporary files it creates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CommonCommunicationError;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.EncryptDecryptStreamHelper;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P010_IshHandler
{
    public class IOControllerTests
    {
        private static byte[] Content(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 13)).ToArray();
        }

        /// <summary>
        /// A local file as the application keeps it: encrypted.
        /// </summary>
        private static string EncryptedFile(byte[] content)
        {
            string path = Path.GetTempFileName();
            using (Stream stream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(path, FileAccess.Write))
            {
                stream.Write(content, 0, content.Length);
            }
            return path;
        }

        private static int ErrorOf(System.Action action)
        {
            return Assert.Throws<CommonCommunicationException>(action).ErrorCode;
        }

        [Fact]
        public void VersionSerialAndModelAreReadAndAnUnknownVersionIsRaised()
        {
            // The settings after the packet size go to the StandInRadio and set the identity
            // values asserted below.
            using (var link = new RadioLink(512, "softwareVersion=R05.06.07", "serial=123ABC4567", "model=M25KSS9PW1AN"))
            {
                Assert.Equal("R05.06.07", link.IO.QuerySoftwareVersion());
                Assert.Equal(Encoding.ASCII.GetBytes("123ABC4567"), link.IO.QueryRadioSerialNumber());
                Assert.Equal("M25KSS9PW1AN", link.IO.QueryRadioModelNumber());

                // The radio answers UnrecognizedValue for a version type it does not have.
                Assert.Equal((int)CommonCommunicationErrorCode.ReadCompatibilityVersionFailure, ErrorOf(() => link.IO.QueryKernelVersion()));
            }
        }

        [Fact]
        public void AFileIsWrittenListedReadAndDeleted()
        {
            using (var link = new RadioLink(256))
            {
                byte[] content = Content(1000);
                // At 256 bytes per packet, the 1000 bytes take several transfers. Writing
                // /data/sub/inner.bin also makes sub appear as a directory in the listing.
                link.IO.FileWrite(0, "/data/notes.bin", new MemoryStream(content));
                link.IO.FileWrite(0, "/data/sub/inner.bin", new MemoryStream(Content(10)));

                List<FileListItemStruct> listing = link.IO.ListDirectoryContents(0, "/data/");
                Assert.Equal(new[] { "notes.bin", "sub" }, listing.Select(f => f.FileName));
                Assert.Equal(FileListItemStruct.TypeOfFile.FILE, listing[0].FileType);
                Assert.Equal(1000u, listing[0].FileSize);
                Assert.Equal(FileListItemStruct.TypeOfFile.Directory, listing[1].FileType);

                Assert.Equal(content, link.IO.FileRead(0, "/data/notes.bin").ToArray());
                // The size of /data also counts the file inside sub: 1000 + 10 = 1010.
                Assert.Equal(1010, link.IO.GetFileOrDirSize(0, "/data"));

                link.IO.DeleteFilesOrDirectory(0, new List<string> { "/data/notes.bin" });
                Assert.Equal(new[] { "sub" }, link.IO.ListDirectoryContents(0, "/data/").Select(f => f.FileName));
                Assert.Equal((int)CommonCommunicationErrorCode.RadioRespondError, ErrorOf(() => link.IO.FileRead(0, "/data/notes.bin")));
            }
        }

        /// <summary>
        /// Sets the base class's IOController to the link's, so the test runs the base class's file
        /// logic over the link.
        /// </summary>
        private class FileSequenceManager : CpsFileSequenceManagerBase
        {
            public FileSequenceManager(IRadioCommand ioController)
            {
                IOController = ioController;
            }
        }

        [Fact]
        public void TheFileSequenceManagerWritesAnEncryptedLocalFileInPlainAndListsOnlyFiles()
        {
            using (var link = new RadioLink(256))
            {
                byte[] content = Content(700);
                string local = EncryptedFile(content);
                var manager = new FileSequenceManager(link.IO);

                // The first file comes from the encrypted local path; the second comes from bytes
                // given directly and goes into a subdirectory.
                manager.WriteFile(new FileItem(0, "/va/hello.wav", 0, null, local));
                manager.WriteFile(new FileItem(0, "/va/old/bye.wav", 0, new byte[] { 1, 2, 3 }));

                // Reading back the plain content shows that the local file was decrypted before it
                // was written.
                Assert.Equal(content, manager.ReadFile(new FileItem(0, "/va/hello.wav", 0)).FileContent);
                List<FileItem> files = manager.ReadFilesListInDir(new FileItem(0, "/va/", 0));
                // The listing of /va/ holds only hello.wav; the old subdirectory is left out.
                Assert.Equal(new[] { "/va/hello.wav" }, files.Select(f => f.FilePath));
                Assert.Equal(700, files[0].FileSize);
                // No .tmp file may remain beside the local file after the write.
                Assert.False(File.Exists(local + ".tmp"));
                File.Delete(local);
            }
        }

        [Fact]
        public void ALanguagePackIsWrittenListedAndDeletedApartFromTheTtsPacks()
        {
            // packSpace sets the space the radio reports before any pack is written.
            using (var link = new RadioLink(256, "packSpace=100000"))
            {
                string packFile = EncryptedFile(Content(600));
                string ttsFile = EncryptedFile(Content(300));
                link.IO.WriteLanguagePack(new PcrLanguagePackInfo { PackID = "en-us", PackFilePath = packFile }, 256, true, null);
                link.IO.WriteTTSLanguagePack(new TTSLanguagePackInfo { PackID = "de-de", PackFilePath = ttsFile }, 256, true, null);

                LanguagePackData packs = link.IO.ReadLanguagePackData();
                var pack = Assert.IsType<PcrLanguagePackInfo>(Assert.Single(packs.LanguagePacks));
                Assert.Equal("en-us", pack.PackID);
                Assert.Equal(600u, pack.Size);
                // Only the 600-byte pack is subtracted (100000 − 600 = 99400), so the 300-byte TTS
                // pack does not reduce the space reported here.
                Assert.Equal(100000u - 600, packs.AvailableSpace);
                Assert.Equal(new[] { "de-de" }, link.IO.ReadTTSLanguagePackInfo().Select(p => p.PackID));

                link.IO.DeleteLanguagePack("en-us", true);
                Assert.Empty(link.IO.ReadLanguagePackInfo());
                Assert.Single(link.IO.ReadTTSLanguagePackInfo());
                // A second delete of the same pack must fail with DeleteLanguagePackFail.
                Assert.Equal((int)CommonCommunicationErrorCode.DeleteLanguagePackFail, ErrorOf(() => link.IO.DeleteLanguagePack("en-us", true)));
                File.Delete(packFile);
                File.Delete(ttsFile);
            }
        }
    }
}
