/*
 * Extracts an encrypted TTS sub-pack into a tts folder and returns the paths it wrote, header file
 * first, then objects in table order. The decrypted pack is copied into memory and its fixed-size
 * header is saved as tts_info.txt. An offset table is then walked, and each object record it
 * points to becomes one file. EnsureInsideFolder checks each stored name before anything is
 * created for it.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pritatro.Common.EncryptDecryptStreamHelper;

namespace Pritatro.Common.Communication.SequenceManager.TTS_Unpack
{
    public class TTSUnpackUtility
    {
        public static List<string> UnpackSubPack(string filePath, string targetFolder)
        {
            List<string> fileNameList = new List<string>();
            // The tts subfolder is created even when filePath is null or empty and nothing is
            // unpacked.
            targetFolder = Path.Combine(targetFolder, "tts");
            if (Directory.Exists(targetFolder) == false)
            {
                Directory.CreateDirectory(targetFolder);
            }
            if (string.IsNullOrEmpty(filePath) == false)
            {
                using (Stream sourceSubPackStream = EnDecryptStreamHelper.Instance.CreateCryptoFlStream(filePath, FileAccess.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Copying into a MemoryStream gives a seekable stream, which the offset
                        // jumps below rely on.
                        sourceSubPackStream.CopyTo(ms);
                        using (BinaryReader _binaryReader = new BinaryReader(ms))
                        {
                            _binaryReader.BaseStream.Position = 0;
                            byte[] subPackHeader = _binaryReader.ReadBytes(344);
                            using (FileStream fs = new FileStream(Path.Combine(targetFolder, "tts_info.txt"), FileMode.Create))
                            {
                                using (BinaryWriter _Writer = new BinaryWriter(fs))
                                {
                                    _Writer.Write(subPackHeader);
                                };
                            };
                            fileNameList.Add(Path.Combine(targetFolder, "tts_info.txt"));

                            // Counts and offsets are little-endian 32-bit values; offsets are
                            // absolute positions in the decrypted data.
                            int objNum = _binaryReader.ReadInt32();
                            for (int i = 0; i < objNum; i++)
                            {
                                int objOffset = _binaryReader.ReadInt32();
                                long curIndex = _binaryReader.BaseStream.Position;
                                _binaryReader.BaseStream.Position = objOffset;
                                _binaryReader.ReadBytes(4);   //read obj type 
                                int objSize = _binaryReader.ReadInt32();
                                byte[] fileNameBuffers = _binaryReader.ReadBytes(256);
                                _binaryReader.ReadBytes(100);   //reserved
                                _binaryReader.ReadBytes(4);	//128K aligned size
                                // The record header is 4 + 4 + 256 + 100 + 4 = 368 bytes and
                                // objSize includes it, so an objSize of 1368 leaves 1000 content
                                // bytes.
                                byte[] fileContentBuffers = _binaryReader.ReadBytes(objSize - 368);
                                // Keeps the second piece after splitting on tts\, e.g.
                                // C:\pack\tts\en\voice.bin gives en\voice.bin; a name starting
                                // with tts\ leaves one piece, so indexing [1] throws.
                                string stFileName = Encoding.Default.GetString(fileNameBuffers).TrimEnd('\0').Split(new string[] { @"tts\" }, System.StringSplitOptions.RemoveEmptyEntries)[1];
                                EnsureInsideFolder(targetFolder, stFileName);
                                if (Directory.Exists(Path.Combine(targetFolder, Path.GetDirectoryName(stFileName))) == false)
                                {
                                    Directory.CreateDirectory(Path.Combine(targetFolder, Path.GetDirectoryName(stFileName)));
                                }
                                using (FileStream fs = new FileStream(Path.Combine(targetFolder, stFileName), FileMode.Create))
                                {
                                    using (BinaryWriter _Writer = new BinaryWriter(fs))
                                    {
                                        _Writer.Write(fileContentBuffers);
                                    };
                                }
                                fileNameList.Add(Path.Combine(targetFolder, stFileName));
                                // Restores the position after the offset just read so the next
                                // pass reads the following table entry.
                                _binaryReader.BaseStream.Position = curIndex;
                            }
                        }
                    }
                }
            }
            return fileNameList;
        }

        private static void EnsureInsideFolder(string baseFolder, string relativePath)
        {
            string basePath = Path.GetFullPath(baseFolder);
            // The trailing separator stops a sibling folder from passing the prefix test: with
            // base C:\out\tts\, the path C:\out\tts2\a.bin is rejected.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
            // GetFullPath resolves .. segments first, so a name like ..\x.bin lands outside the
            // base and throws InvalidDataException.
            if (!fullPath.StartsWith(basePath, System.StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Invalid file name in language pack: " + relativePath);
            }
        }
    }
}
