using System.Collections.Generic;
using System.Text;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One entry of a radio directory listing. The listing the radio transfers after a
    /// ReadFileList request is a run of entries, each a type byte, the size as four bytes
    /// big-endian and the name in UTF-8 ending with a zero byte.
    /// </summary>
    public struct FileListItemStruct
    {
        /// <summary>
        /// Entry type byte; bit 0 is set for a file.
        /// </summary>
        public enum TypeOfFile : byte
        {
            Directory = 0x00,
            FILE = 0x01,

            // Other spellings used by the callers
            FzoFile = FILE,
        }

        /// <summary>
        /// Bytes of the type and size in front of the name
        /// </summary>
        private const int EntryHeaderSize = 5;

        public TypeOfFile FileType { get; set; }

        /// <summary>
        /// Name of the entry, without its directory
        /// </summary>
        public string FileName { get; set; }

        public uint FileSize { get; set; }

        /// <summary>
        /// Parse the listing the radio transferred; an entry cut short at the end of the data is
        /// dropped.
        /// </summary>
        public static List<FileListItemStruct> ParseTransferData(byte[] data)
        {
            List<FileListItemStruct> items = new List<FileListItemStruct>();
            int index = 0;
            while (data != null && index + EntryHeaderSize < data.Length)
            {
                int nameStart = index + EntryHeaderSize;
                int nameEnd = System.Array.IndexOf(data, (byte)0, nameStart);
                if (nameEnd < 0)
                {
                    break;
                }

                FileListItemStruct item = new FileListItemStruct();
                item.FileType = (TypeOfFile)data[index];
                item.FileSize = (uint)(data[index + 1] << 24 | data[index + 2] << 16 | data[index + 3] << 8 | data[index + 4]);
                item.FileName = Encoding.UTF8.GetString(data, nameStart, nameEnd - nameStart);
                items.Add(item);
                index = nameEnd + 1;
            }
            return items;
        }
    }
}
