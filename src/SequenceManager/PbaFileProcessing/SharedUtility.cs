/*
 * Creates a new folder named by a fresh GUID under the storage folder and returns its path. It can
 * also delete a given folder with all its contents.
 */
using System;
using System.IO;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    class SharedUtility
    {
        public static string GetTempFolder()
        {
            string path = Path.Combine(GlobalConstansts.StorageFolder, Guid.NewGuid().ToString());
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static void DeletTempFolder(String folder)
        {
            // A missing folder is skipped instead of making Directory.Delete throw.
            if(Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
