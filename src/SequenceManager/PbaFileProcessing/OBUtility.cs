/*
 * Decrypts an archive file, extracts it into an "ob" subfolder of the target folder, and returns
 * the paths of the extracted files. The decrypted bytes pass through a temporary .zip file beside
 * the source, which is removed after extraction. Manifest.xml is deleted rather than returned.
 * When no source path is given, the method only lists files already in the "ob" folder. Only
 * top-level files are listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pritatro.Common.EncryptDecryptStreamHelper;
using System.IO;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    internal class OBUtility
    {
        private static readonly string OBManifest = "Manifest.xml";
        /// <summary>
        /// Byte count that RemoveRMHeader strips from the start of a file.
        /// </summary>
        private static readonly int OBFileHeaderLength = 61;

        internal static List<string> UnpackOBFiles(string obFilePath, string targetFolder)
        {
            List<string> fileList = new List<string>();

            targetFolder = Path.Combine(targetFolder, "ob");
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            if (!String.IsNullOrEmpty(obFilePath))
            {
                // FileMode.Create below overwrites any existing file with this name.
                var zipFileName = obFilePath + ".zip";
                using (var str = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(obFilePath, FileAccess.Read))
                {
                    using (var fs = new FileStream(zipFileName, FileMode.Create, FileAccess.Write))
                    {
                        // The inner using closes the zip file before Unzip opens it.
                        str.CopyTo(fs);
                    }
                    ZipFileUtility.Unzip(zipFileName, targetFolder);
                    try
                    {
                        // A failed delete is ignored and leaves the decrypted zip on disk.
                        File.Delete(zipFileName);
                    }
                    catch
                    {   
                    }
                }
            }

            foreach (var file in Directory.EnumerateFiles(targetFolder))
            {
                // The match ignores case, so "manifest.XML" is also removed.
                if (String.Compare(Path.GetFileName(file), OBManifest, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    fileList.Add(file);
                }
                else
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                    }
                }
            }
            return fileList;
        }

        /// <summary>
        /// Rewrites the file in place without its first 61 bytes; a file of 61 bytes or fewer ends
        /// up empty.
        /// </summary>
        static void RemoveRMHeader(string filename)
        {
            var buf = File.ReadAllBytes(filename);
            File.WriteAllBytes(filename,buf.Skip(OBFileHeaderLength).ToArray());
        }
    }
}
