/*
 * Packs a PBA object into an in-memory zip archive. The archive holds Manifest.xml and the PBA's
 * CMP bytes stored under codeplug.cmp. The archive is returned as a byte array.
 */
using System.IO;
using System.IO.Compression;
using Pritatro.Common.Communication.Extensions;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.AmpConfigPackage
{
    public class PackageGenerator
    {
        private const string ManifestFileName = "Manifest.xml";
        /// <summary>
        /// This is public and is also the name the manifest records, so the manifest always points
        /// at the entry written below.
        /// </summary>
        public const string CodeplugFileName = "codeplug.cmp";

        public byte[] GeneratePackage(PbaObject pba)
        {
            using (var packageStream = new MemoryStream())
            {
                CreateConfigurationPackage(packageStream, pba);
                // ToArray runs after CreateConfigurationPackage has disposed the archive, so the
                // zip's central directory has already been written to the stream.
                return packageStream.ToArray();
            }
        }

        private void CreateConfigurationPackage(Stream stream, PbaObject pba)
        {
            // leaveOpen keeps packageStream usable after the archive is disposed. Without it,
            // GeneratePackage could not read the finished bytes.
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
            {
                // Each entry stream is closed before the next CreateEntry, because a ZipArchive in
                // Create mode allows only one open entry at a time.
                using (var manifestEntryStream = archive.CreateEntry(ManifestFileName).Open())
                using (var manifestStream = ManifestXmlHelper.CreateManifest(CodeplugFileName))
                    manifestStream.WriteTo(manifestEntryStream);

                var codeplugEntry = archive.CreateEntry(CodeplugFileName);
                byte[] codeplugBytes = pba.ToCmpBytes();
                using (var codeplugStream = codeplugEntry.Open())
                    codeplugStream.Write(codeplugBytes, 0, codeplugBytes.Length);
            }
        }
    }
}
