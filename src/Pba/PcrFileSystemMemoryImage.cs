using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A PCR file-system image: a local file, or a directory, that goes to a path in a partition of
    /// the radio's file system.
    /// </summary>
    [Serializable]
    public class PcrFileSystemMemoryImage : RadioImage
    {
        public uint PartitionId { get; set; }

        public uint OptionFlag { get; set; }

        /// <summary>
        /// Path of the file or directory on the radio.
        /// </summary>
        public string RadioPathName { get; set; }

        public long FileSize { get; set; }

        public bool IsDirectory { get; set; }
    }
}
