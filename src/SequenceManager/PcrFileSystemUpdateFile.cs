namespace Pritatro.Common.Communication.SequenceManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security.Cryptography;
    using System.Xml;
    using CommonUtil;
    using Communication.Pba;

    /// <summary>
    /// PCR filesystem updatefile.xml file creation class
    /// </summary>
    internal class PcrFileSystemUpdateFile
    {
        /// <summary>
        /// Const for XML header
        /// </summary>
        private const string XMLHEADER = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><root></root>";

        /// <summary>
        /// 4 bytes 0
        /// </summary>
        private const string HEXZERO = "0x00000000";

        /// <summary>
        /// String 0x
        /// </summary>
        private const string HEXPREFIX = "0x";

        /// <summary>
        /// Hexadecimal 4 digit format
        /// </summary>
        private const string HEX4FORMAT = "x4";

        /// <summary>
        /// Hexadecimal 8 digit format
        /// </summary>
        private const string HEX8FORMAT = "x8";

        /// <summary>
        /// FTL
        /// </summary>
        public const string FTL = "FTL";

        /// <summary>
        /// Size
        /// </summary>
        private const string SIZE = "Size";

        /// <summary>
        /// Root
        /// </summary>
        private const string ROOT = "root";

        /// <summary>
        /// MD5CHECKSUM
        /// </summary>
        public const string MD5CHECKSUM = "MD5_CheckSUM";

        /// <summary>
        /// Partition
        /// </summary>
        public const string PARTITION = "Partition";

        /// <summary>
        /// Filesystem
        /// </summary>
        public const string FILESYSTEM = "FileSystem";

        /// <summary>
        /// RawNAND
        /// </summary>
        public const string RAWNAND = "RawNAND";

        /// <summary>
        /// Type
        /// </summary>
        public const string TYPE = "Type";

        /// <summary>
        /// Payload
        /// </summary>
        public const string PAYLOAD = "Payload";

        /// <summary>
        /// Id
        /// </summary>
        public const string ID = "ID";

        /// <summary>
        /// OptionFlags
        /// </summary>
        public const string OPTIONFLAGS = "OptionFlags";

        /// <summary>
        /// Path
        /// </summary>
        public const string PATH = "Path";

        /// <summary>
        /// Nand partition xml node path.
        /// </summary>
        private const string NANDPAYLOADPATH = "//Partition[@Type='RawNAND']/Payload";

        /// <summary>
        /// FTL payload path in xml node.
        /// </summary>
        private const string FTLPAYLOADPATH = "//Partition[@Type='FTL']/Payload";

        /// <summary>
        /// File system payload path in xml node.
        /// </summary>
        private const string FILEPAYLOADPATH = "//Partition[@Type='FileSystem']/Payload";

        /// <summary>
        /// Start ID
        /// </summary>
        public const string PARTITION_STARTID = "Start_ID";

        /// <summary>
        /// End ID
        /// </summary>
        public const string PARTITION_ENDID = "End_ID";

        /// <summary>
        /// Initializes a new instance of the PcrFileSystemUpdateFile class
        /// </summary>
        private PcrFileSystemUpdateFile()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PcrFileSystemUpdateFile class
        /// </summary>
        /// <param name="radioImage">image file</param>
        /// <param name="files">files under the folder</param>
        private PcrFileSystemUpdateFile(PcrFileSystemMemoryImage radioImage, List<FileItem> files)
        {
        }

        /// <summary>
        /// Create a xml file to update using sag.
        /// </summary>
        /// <param name="image">Memory Image of radio</param>
        /// <param name="filesInFolder">List of xml file</param>
        /// <returns>xml document for radio update</returns>
        public static XmlDocument CreateUpdateFileXml(PcrFileSystemMemoryImage image, List<FileItem> filesInFolder)
        {
            // Each file name without its extension must parse as a 16-bit hex number, or the sort
            // throws; the payloads are then ordered by that number.
            filesInFolder.Sort(SortFilesByFileName);

            var xmlFile = new XmlDocument();
            xmlFile.LoadXml(XMLHEADER);

            var partition = xmlFile.CreateElement(PARTITION);
            // Defaults to the file-system partition for any file type not listed below.
            var filetype = FILESYSTEM;
            switch (image.FileType)
            {
                case RadioImage.UpdateFileType.Sw:
                    filetype = FILESYSTEM;
                    break;
                case RadioImage.UpdateFileType.FTL:
                    filetype = FTL;
                    break;
                case RadioImage.UpdateFileType.RawNAND:
                    filetype = RAWNAND;
                    break;
            }

            partition.SetAttribute(TYPE, filetype);
            foreach (FileItem fileItem in filesInFolder)
            {
                var payload = xmlFile.CreateElement(PAYLOAD);

                // BitConverter writes upper-case hex pairs separated by dashes. For example, bytes
                // 0x0A and 0xFF become "0A-FF", which is then stored as "0AFF".
                string hexvalue = BitConverter.ToString(fileItem.FileContent);  // Transform the data to hex string flat
                hexvalue = hexvalue.Replace("-", "");
                payload.InnerText = hexvalue;

                payload.SetAttribute(ID, HEXPREFIX + image.PartitionId.ToString(HEX4FORMAT, CultureInfo.InvariantCulture));  //// SET file System ID in HEX, start by 0x.
                payload.SetAttribute(OPTIONFLAGS, HEXPREFIX + image.OptionFlag.ToString(HEX8FORMAT, CultureInfo.InvariantCulture));
                payload.SetAttribute(PATH, fileItem.FilePath.ToString(CultureInfo.InvariantCulture));  //// Radio file path.
                // The x4 format sets a minimum width, not a limit, so sizes above 0xFFFF are
                // written with more digits.
                payload.SetAttribute(SIZE, HEXPREFIX + fileItem.FileSize.ToString(HEX4FORMAT, CultureInfo.InvariantCulture));            //// Size of file is HEX, start by 0x.
                var md5 = GetMd5(fileItem.FileContent);
                payload.SetAttribute(MD5CHECKSUM, md5);
                partition.AppendChild(payload);
            }

            xmlFile.DocumentElement.AppendChild(partition);

            return xmlFile;
        }

        /// <summary>
        /// To find out the md5 value of the value
        /// </summary>
        /// <param name="value">Byte array for which md5 value to be calculated</param>
        /// <returns>MD5 value of data</returns>
        public static string GetMd5(byte[] value)
        {
            var md5Value = string.Empty;
            using (MD5 md = new MD5CryptoServiceProvider())
            {
                // The result is 32 hex digits; it is returned in lower case, and readers compare
                // it without regard to case.
                md5Value = BitConverter.ToString(md.ComputeHash(value));
                md5Value = md5Value.Replace("-", "");
            }

            return md5Value.ToLowerInvariant();
        }

        #region PrivateMethod

        /// <summary>
        /// Sorts the files by file name.
        /// </summary>
        /// <param name="x">left file item</param>
        /// <param name="y">right file item</param>
        /// <returns>file name 0, x &gt; y 1, x &lt; y -1</returns>
        private static int SortFilesByFileName(FileItem x, FileItem y)
        {
            string xName = Path.GetFileNameWithoutExtension(x.FilePath);
            string yName = Path.GetFileNameWithoutExtension(y.FilePath);

            // Convert throws on a name that is not hex or does not fit in 16 bits.
            ushort xNumber = Convert.ToUInt16(xName, fromBase: 16);
            ushort yNumber = Convert.ToUInt16(yName, fromBase: 16);

            if (xNumber == yNumber)
            {
                return 0;
            }

            if (xNumber > yNumber)
            {
                return 1;
            }

            return -1;
        }
        #endregion
    }
}
