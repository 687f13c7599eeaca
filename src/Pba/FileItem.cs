using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One file of the radio's file system: its partition and path on the radio, its size, and its
    /// content, held in memory or in a local file at URI.
    /// </summary>
    [Serializable]
    public class FileItem
    {
        public FileItem()
        {
        }

        public FileItem(ushort partionID, string filePath, long fileSize, byte[] fileContent = null, string uri = null, string name = null)
        {
            PartionID = partionID;
            FilePath = filePath;
            FileSize = fileSize;
            FileContent = fileContent;
            URI = uri;
            Name = name;
        }

        /// <summary>
        /// Partition of the radio's file system that holds the file.
        /// </summary>
        public ushort PartionID { get; set; }

        /// <summary>
        /// Path of the file on the radio; a directory path ends with its separator.
        /// </summary>
        public string FilePath { get; set; }

        public long FileSize { get; set; }

        public byte[] FileContent { get; set; }

        /// <summary>
        /// Local file that holds the content when FileContent is empty.
        /// </summary>
        public string URI { get; set; }

        public string Name { get; set; }
    }
}
