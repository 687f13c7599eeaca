/*
 * Turns an encrypted zip package into the files to flash. It decrypts and extracts the archive,
 * parses the manifest entry, and gives each component a new FileItem with the matching entry's
 * content aimed at the target path. With no manifest entry the list comes back empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.EncryptDecryptStreamHelper;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    public class OBPackage : IOBPackage
    {
        public IEnumerable<FileItem> GetFlashFiles(string zipFile)
        {
            List<FileItem> fileItems = new List<FileItem>();
            try
            {
                IEnumerable<FileItem> file = null;
                using (Stream ms = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(zipFile, FileAccess.Read))
                {
                    file = ZipFileUtility.ExtractStreamFromZip(ms);
                    ms.Close();
                }
                if (file != null)
                {
                    // SingleOrDefault throws when more than one entry name ends with the manifest
                    // name.
                    FileItem manifestFile = file.SingleOrDefault(a => a.Name.EndsWith(OBConstants.MANIFESTFILENAME, StringComparison.OrdinalIgnoreCase));
                    if (manifestFile != null)
                    {
                        OBManifest manifest = new OBManifest(manifestFile.FileContent);
                        if (manifest != null && manifest.Components != null)
                        {
                            foreach (Componet com in manifest.Components)
                            {
                                FileItem fileItem = new FileItem();
                                // If no entry matches, elem is null and the next line throws; like
                                // every failure in this block, that is rethrown as
                                // CommonCommunicationException.
                                FileItem elem = file.SingleOrDefault(a => a.Name.EndsWith(com.FileName, StringComparison.OrdinalIgnoreCase));
                                fileItem.FileContent = elem.FileContent;
                                fileItem.FileSize = elem.FileSize;
                                fileItem.PartionID = 0;
                                // Plain concatenation, so TargetDir must carry its trailing
                                // separator: /flash/ plus app.bin gives /flash/app.bin.
                                fileItem.FilePath = com.TargetDir + com.FileName;
                                fileItems.Add(fileItem);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.UnCompressFileItemFromStringFail, e);
            }
            return fileItems;
        }
    }
}
