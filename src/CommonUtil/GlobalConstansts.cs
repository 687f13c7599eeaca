using System.IO;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// Places the library keeps its working files.
    /// </summary>
    public static class GlobalConstansts
    {
        /// <summary>
        /// Folder for temporary work files (Wi-Fi upload sets and the like), under the user's temp
        /// folder.
        /// </summary>
        public static string StorageFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "Pritatro.Common.Communication"); }
        }
    }
}
