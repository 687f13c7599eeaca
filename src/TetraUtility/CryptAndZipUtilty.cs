/*
 * Reads and writes XML files kept on disk in mixed and compressed form by CryptAndZip, always
 * passing the two byte arrays from StrangeName. Loading reads the whole file, has CryptAndZip
 * unmix and decompress it into a buffer, decodes that buffer as text and parses it into an
 * XmlDocument or XDocument. Saving writes plain XML first and then calls CryptAndZip with the same
 * path as source and target, so between the two steps the file holds plain XML. The class also
 * offers a first-line XML test and SHA-256 hashing of passwords.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using Pritatro.Common.Communication.TetraSecurity;
using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication.TetraUtility
{
    public static class CryptAndZipUtilty
    {
        public static XmlDocument LoadXmlWhenDebugOrUnmixDecompressXml(string fileName)
        {
            XmlDocument xmlDoc = new XmlDocument();

            string strXml = GetXmlTextWhenDebugOrUnmixDecompressXml(fileName);
            xmlDoc.LoadXml(strXml);
            return xmlDoc;
        }

        public static XDocument LoadXmlWhenDebugOrUnmixDecompressXmlIntoXDocument(string fileName)
        {
            return System.Xml.Linq.XDocument.Parse(GetXmlTextWhenDebugOrUnmixDecompressXml(fileName)); ;
        }

        public static string GetXmlTextWhenDebugOrUnmixDecompressXml(string fileName)
        {
            return UnmixDecompressFile2XmlStr(fileName);
        }

        /// <summary>
        /// Despite its name, this has no debug check and always compresses; unlike
        /// SaveXmlAndCompressMix it does not create a missing folder, so Save throws in that case.
        /// </summary>
        public static void SaveXmlAndCompressMixWhenNotDebug(XmlDocument xmlDoc, string fileName)
        {
            xmlDoc.Save(fileName);
            Pritatro.Common.Communication.TetraSecurity.CryptAndZip.CompressMixFile(fileName, fileName, true, DefOne, DefTwo);
        }

        public static void SaveXmlAndCompressMix(XmlDocument xmlDoc, string fileName)
        {
            string dir = System.IO.Path.GetDirectoryName(fileName);
            // A bare file name gives an empty directory name, which is skipped because
            // CreateDirectory rejects an empty path.
            if (!Directory.Exists(dir) && !String.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            xmlDoc.Save(fileName);
            Pritatro.Common.Communication.TetraSecurity.CryptAndZip.CompressMixFile(fileName, fileName, true, DefOne, DefTwo);
        }

        /// <summary>
        /// Transfer Xml file which is mixed and zip to be a normal string
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string UnmixDecompressFile2XmlStr(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);

                byte[] buf = new byte[0];
                // buf starts empty so it can be passed by ref; the call fills it with the
                // decompressed bytes.
                CryptAndZip.UnmixDecompressFile(buffer, ref buf, true, DefOne, DefTwo);

                using (MemoryStream ms = new MemoryStream(buf))
                {
                    // StreamReader decodes as UTF-8 unless the data begins with a byte order mark.
                    return new StreamReader(ms).ReadToEnd();
                }
            }
        }

        public static void UnmixDecompressBuffer2Buffer(byte[] bufferIn, out byte[] bufferOut)
        {
            // Assigned before the call because it is passed on by ref; CryptAndZip fills it.
            bufferOut = new byte[0];

            CryptAndZip.UnmixDecompressFile(bufferIn, ref bufferOut, true, DefOne, DefTwo);
        }

        /// <summary>
        /// Attention: can not read xml file with utf-8 encoding, 
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool IsXmlFile(string file)
        {
            // Any failure to open or read the file yields false rather than an exception.
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    while (!sr.EndOfStream)
                    {
                        string tmpStr = sr.ReadLine().Trim();

                        // Only the first non-blank line is checked and it must begin with the XML
                        // declaration. A file starting with a comment or a bare root element
                        // returns false, as does an empty or all-blank file.
                        if (!string.IsNullOrEmpty(tmpStr))
                        {
                            if (tmpStr.StartsWith("<?xml", StringComparison.Ordinal))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public static byte[] GetSHA256(string userPassword)
        {
            // Uses Windows-1252 rather than UTF-8, so 'é' is hashed as the single byte 0xE9; a
            // hash computed elsewhere must use the same code page to compare equal.
            return GetSHA256(CodepageUtil.GetEncoding(1252).GetBytes(userPassword));
        }

        /// <summary>
        /// Converts the given string to a SHA256 hash.
        /// </summary>
        /// <param name="userPasswordByte"></param>
        /// <returns>the hash</returns>
        public static byte[] GetSHA256(byte[] userPasswordByte)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(userPasswordByte);
            }
        }

        /// <summary>
        /// Read from StrangeName on each access, which builds a new array every time.
        /// </summary>
        private static byte[] DefOne
        {
            get
            {
                return StrangeName.DefOne;
            }
        }

        private static byte[] DefTwo
        {
            get
            {
                return StrangeName.DefTwo;
            }
        }
    }
}
