/*
 * Moves .cpg tuning files on certain radios from the parent tuning folder into its app_tuning
 * subfolder when version checks show they were written to the wrong place. The public sequencer
 * first checks the product family and the codeplug version. It then reads the version stored in
 * 1069.cpg in the wrong folder and compares it with the copy in the correct folder and with the
 * codeplug version. Only when every check passes are the wrong folder's files buffered, the
 * correct folder cleared of .cpg files, the buffers written there, and the wrong folder's .cpg
 * files deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.IshHandler;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication.SequenceManager
{
    /// <summary>
    /// All members are static, so the sequencer is called without an instance.
    /// </summary>
    class PcrTuningPathFixUpHandler
    {
        /// <summary>
        /// Folder constants are joined to file names by plain concatenation, so both must keep
        /// their trailing slash.
        /// </summary>
        public const string WRONGTUNINGPATH = @"/opt/pcr/rel/data/tuning/";
        public const string CORRECTTUNINGPATH = @"/opt/pcr/rel/data/tuning/app_tuning/";
        /// <summary>
        /// FetchTuningVersionForParadise reads this file's version from each folder.
        /// </summary>
        public const string TUNINGVERSIONFILE = @"1069.cpg";
        public const string CODEPLUGFILEEXT = ".cpg";

        /// <summary>
        /// Returns silently in each of these cases: an unsupported family, a rejected codeplug
        /// version, an unreadable version file in the wrong folder, a version mismatch, or any
        /// exception from a radio call, which the empty catch absorbs.
        /// </summary>
        public static void PcrTuningPathFixUpSequencer(DeviceInfoFetcher DIFetcher,IRadioCommand ioController)
        {
            try
            {
                if (DIFetcher.ProductFamily != ProductFamily.CrownMedia_Mag_One_BPlus
                    && DIFetcher.ProductFamily != ProductFamily.Paradise)
                {
                    return;
                }

                //Only specialized known codeplug versions is meet the requirement for upgrading File, 
                //It's needed to filter out invalid code versions preventing from mystery radio behaviors.
                if (String.IsNullOrEmpty(DIFetcher.CodeplugVersion) || !IsTuningPathFixupVersions(DIFetcher.CodeplugVersion))
                {
                    return;
                }

                string wrongfolderVer = string.Empty;
                // The && short-circuits, so the comparison runs only after the wrong-folder fetch
                // succeeded and wrongfolderVer holds the version read there.
                if (CheckIfTuningPathWrong(DIFetcher, out wrongfolderVer) && CompareTuningVersionMatched(DIFetcher, wrongfolderVer))
                {
                    //copy each files in the wrong tuning folder to the correct tuning folder
                    CopyWrongPathTuningFiles2CorrectPath(ioController);
                }
            }
            catch { }
        }

        private static bool IsTuningPathFixupVersions(string ver)
        {
            return UtilityMethods.CheckIfParadiseTuningPathFixupVersions(ver);
        }

        private static void CopyWrongPathTuningFiles2CorrectPath(IRadioCommand ioController)
        {
            // Files are fully buffered before anything is deleted, and the wrong folder is cleared
            // last. If a write throws, that final delete is skipped and the originals remain.
            List<FileItem> TuningFiles = ReadOutTuningFolderFiles(ioController, WRONGTUNINGPATH);

            //if there are files saved in tuning folder when trigger to code upgrading,save them first.
            //Otherwise, upgrade files will be overlapped i.e. till next reboot
            //or next upgrade invocation,then new files will be loaded on correctly folder
            //delete them else
            if (TuningFiles.Count > 0)
            {
                //1st to delete the possibly containing same indicator.cpg
                DeleteTuningFiles(ioController, CORRECTTUNINGPATH);

                //2nd to past each files of TuningFiles to the new folder
                PastCorrectTuningFiles(ioController, TuningFiles);

                //finally delete the wrongly path files
                DeleteTuningFiles(ioController, WRONGTUNINGPATH);
            }
        }

        private static void PastCorrectTuningFiles(IRadioCommand ioController, List<FileItem> filelist)
        {
            foreach(FileItem fitem in filelist)
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(fitem.FileContent))
                {
                    // Each file keeps its original name under the correct folder.
                    ioController.FileWrite(0, CORRECTTUNINGPATH+fitem.Name, stream, null, false);
                }
            }

        }

        private static List<FileItem> ReadOutTuningFolderFiles(IRadioCommand ioController,string folder)
        {
             List<FileItem> retvalue = new List<FileItem>();

             Pba.FileListItemStruct[] folderfile = ioController.ListDirectoryContents(0, folder).ToArray();

             foreach (Pba.FileListItemStruct fls in folderfile)
             {
                 // Keeps only entries with bit 0 of FileType set and a name ending in .cpg,
                 // ignoring case. DeleteTuningFiles applies the same filter, so deletion targets
                 // the same kind of entries that are copied.
                 if (((int)fls.FileType & 1) == 1 && fls.FileName.EndsWith(PcrTuningPathFixUpHandler.CODEPLUGFILEEXT, StringComparison.OrdinalIgnoreCase))
                 {
                     using (System.IO.MemoryStream stream = ioController.FileRead(0, folder + fls.FileName, null))
                     {
                         byte[] content_bytes = stream.ToArray();

                         FileItem anItem = new FileItem();
                         anItem.Name = fls.FileName;
                         anItem.FileContent = content_bytes;
                         anItem.FileSize = content_bytes.Length;
                         retvalue.Add(anItem);
                     }

                 }
             }
             return retvalue;

        }

        private static void DeleteTuningFiles(IRadioCommand ioController,string folder)
        {
            // Full paths are collected first and removed in a single DeleteFilesOrDirectory call.
            List<string> DeleteList = new List<string>();
            Pba.FileListItemStruct[] cfolder = ioController.ListDirectoryContents(0, folder).ToArray();

            foreach (Pba.FileListItemStruct fls in cfolder)
            {
                if (((int)fls.FileType & 1) == 1 && fls.FileName.EndsWith(PcrTuningPathFixUpHandler.CODEPLUGFILEEXT, StringComparison.OrdinalIgnoreCase))
                {
                    DeleteList.Add(folder + fls.FileName);
                }
            }

            ioController.DeleteFilesOrDirectory(0, DeleteList);
        }

        private static bool CompareTuningVersionMatched(DeviceInfoFetcher difether,string wrongVer)
        {
            // The move goes ahead only when the correct folder's version starts with one of these
            // two prefixes.
            List<string> emgrVer = new List<string>();
            emgrVer.Add("0904");
            emgrVer.Add("1000");

            string correctVer = string.Empty;
            // Returns false when no version can be fetched from the correct folder.
            if (difether.FetchTuningVersionForParadise(CORRECTTUNINGPATH + TUNINGVERSIONFILE, out correctVer))
            {
                // Only the first four characters are compared, and a shorter string makes
                // Substring throw. Reassigning wrongVer changes only the local copy.
                string wrongCodePlugVer = difether.CodeplugVersion.Substring(0, 4);
                wrongVer = wrongVer.Substring(0, 4);
                correctVer = correctVer.Substring(0, 4);

                // The codeplug and wrong-folder versions must agree, and both must differ from the
                // correct-folder version. For example, with a correct-folder version starting
                // "1000" and both other versions starting with the same four characters that pass
                // the fixup check, the result is true. If the wrong folder also reports "1000",
                // the result is false.
                if (wrongCodePlugVer.Equals(wrongVer, StringComparison.Ordinal)
                    && !wrongCodePlugVer.Equals(correctVer, StringComparison.Ordinal)
                    && !wrongVer.Equals(correctVer, StringComparison.Ordinal)
                    && emgrVer.Contains(correctVer)
                    && IsTuningPathFixupVersions(wrongVer))
                {
                    return true;
                }
            }

            return false;
        }


        private static bool CheckIfTuningPathWrong(DeviceInfoFetcher difether,out string wrongfolderVer)
        {
            // Reports whether a version could be fetched from 1069.cpg in the parent folder.
            return difether.FetchTuningVersionForParadise(WRONGTUNINGPATH + TUNINGVERSIONFILE, out wrongfolderVer);
        }
        
    }
}
