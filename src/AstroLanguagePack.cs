/*
 * Loads one language pack from encrypted files listed in a LanguagePackData. The data constructor
 * first decrypts the LPXML entry into an XmlDocument, then reads and decrypts the Manifest entry
 * into a byte array. GetDataForLp serves from that cached state: a base64 payload out of the XML,
 * or a copy of the manifest. After the default constructor both stay null, so GetDataForLp throws
 * InValidData. GetManifest reads a file on its own and ignores the cache.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using GeneralError;
using AcpCryptoLib;
using Pritatro.Common.Communication.Pba;
using CommonCommunicationError;
using System.Diagnostics.CodeAnalysis;

namespace Pritatro.Common.Communication
{
    [SuppressMessage ("Microsoft.Naming", "CA1704", MessageId = "langPackDoc", Justification="Usage of 'doc' in the name is acceptable as it stands for document.")]
    internal sealed class AstroLanguagePack
    {
        /// <summary>
        /// Decrypted LPXML document, filled by LoadlpXml; GetDataForLp needs it to be non-null.
        /// </summary>
        private XmlDocument langPackDoc;

        private LanguagePackData _lpData;
        /// <summary>
        /// Decrypted manifest bytes, filled by LoadManifest; GetDataForLp hands out copies of it.
        /// </summary>
        private byte[] manifest;

        public AstroLanguagePack(LanguagePackData lpData)
        {
            this._lpData = lpData;
            langPackDoc = null;
            manifest = null;
            // The XML loads before the manifest, so a missing XML file fails construction before
            // any manifest file is opened.
            LoadlpXml();
            LoadManifest();
        }

        /// <summary>
        /// Default ctor of Language Pack class.
        /// </summary>
        public AstroLanguagePack()
        {
            _lpData = null;
            this.langPackDoc = null;
            manifest = null;
        }

        private void LoadlpXml()
        {
            // Checked outside the try, so InValidData reaches the caller unchanged instead of
            // being turned into LanguageFilePackNotFound.
            if (_lpData == null ||
                _lpData.LanguagePacks.Any(lp => lp == null))
            {
                throw new GeneralException(GeneralErrorCode.InValidData);
            }

            langPackDoc = null;
            try
            {
                // The first entry whose fileType is LPXML wins. An entry that is not an
                // AstroFilePackInfo makes the cast throw, and the catch below reports that as
                // LanguageFilePackNotFound.
                AstroFilePackInfo filePackInfo =
                    (AstroFilePackInfo)_lpData.LanguagePacks.Find(
                    lp => ((AstroFilePackInfo)lp).fileType ==
                        AstroFilePackInfo.LanguagePackType.LPXML);

                if (filePackInfo != null && !string.IsNullOrEmpty(filePackInfo.encFileName) &&
                    File.Exists(filePackInfo.encFileName))
                                            
                {
                    AcpXMLEncryptDecrypt acpXmlSec = new AcpXMLEncryptDecrypt();
                    langPackDoc = acpXmlSec.DecryptXMLFile(filePackInfo.encFileName);
                }
                else
                {
                    throw new CommonCommunicationException
                        (CommonCommunicationErrorCode.LanguageFilePackNotFound);
                }
            }
            catch
            {
                throw new CommonCommunicationException
                        (CommonCommunicationErrorCode.LanguageFilePackNotFound);
            }
        }

        private void LoadManifest()
        {
            if (_lpData == null ||
                _lpData.LanguagePacks.Any(lp => lp == null))
            {
                throw new GeneralException(GeneralErrorCode.InValidData);
            }

            this.manifest = null;
            try
            {
                AstroFilePackInfo filePackInfo =
                    (AstroFilePackInfo)_lpData.LanguagePacks.Find(
                    lp => ((AstroFilePackInfo)lp).fileType ==
                        AstroFilePackInfo.LanguagePackType.Manifest);

                if (filePackInfo != null && !string.IsNullOrEmpty(filePackInfo.encFileName) &&
                    File.Exists(filePackInfo.encFileName))
                {
                    // Decrypts the whole file into the manifest field. If ReadFile throws, the
                    // field stays null because it was cleared first.
                    ReadFile(out this.manifest, filePackInfo.encFileName, true);
                }
                else
                {
                    throw new CommonCommunicationException
                    (CommonCommunicationErrorCode.LanguageFilePackNotFound);
                }
            }
            catch
            {
                throw new CommonCommunicationException
                    (CommonCommunicationErrorCode.LanguageFilePackNotFound);
            }
        }

        /// <summary>
        /// Method to get the manifest of the encrypted file pack.
        /// </summary>
        public byte[] GetManifest(AstroFilePackInfo manifest)
        {
            if (manifest == null)
            {
                throw new GeneralException(GeneralErrorCode.InValidData);
            }

            // Returns null rather than throwing when the file is missing or cannot be read or
            // decrypted.
            byte[] mfBytes = null;
            try
            {
                if (!string.IsNullOrEmpty(manifest.encFileName) &&
                    File.Exists(manifest.encFileName))
                {
                    ReadFile(out mfBytes, manifest.encFileName, true);
                }
            }
            catch
            {
                mfBytes = null;
            }
            return mfBytes;
        }

        public byte[] GetDataForLp(AstroFilePackInfo lpfile)
        {
            if (lpfile == null || this.langPackDoc == null
                || this.manifest == null)
            {
                throw new GeneralException(GeneralErrorCode.InValidData);
            }

            byte[] dataBytes = null;
            try
            {
                if (lpfile.fileType == AstroFilePackInfo.LanguagePackType.LPXML)
                {
                    // Looks up the file element whose id attribute equals sourceFileId. Its
                    // children are scanned in document order.
                    XmlNode lpfileNode = langPackDoc.SelectSingleNode("//lpack/data/file[@id='" + lpfile.sourceFileId + "']");
                    if (lpfileNode != null)
                    {
                        foreach (XmlNode node in lpfileNode.ChildNodes)
                        {
                            if (node.Name.Equals("filename"))
                            {
                                // A filename child that differs from the file-name part of
                                // sourceFilePath stops the scan. A payload that came before it has
                                // already been decoded and is still returned; a payload after it
                                // is not.
                                if (!(node.InnerText.Equals(Path.GetFileName(lpfile.sourceFilePath))))
                                    break;
                            }
                            if (node.Name.Equals("payload"))
                            {
                                // Invalid base64 throws here, and the catch turns that into a null
                                // result.
                                dataBytes = Convert.FromBase64String(node.InnerText);
                            }
                        }
                    }
                }
                else if (lpfile.fileType == AstroFilePackInfo.LanguagePackType.Manifest)
                {
                    // Hands out a copy, so callers cannot change the cached manifest. Any fileType
                    // other than LPXML or Manifest returns null.
                    dataBytes = new byte[this.manifest.Length];
                    this.manifest.CopyTo(dataBytes, 0);
                }
            }
            catch
            {
                dataBytes = null;
            }
            return dataBytes;
        }

        private void ReadFile(out byte[] readBuffer, string filePath, bool decrypt)
        {
            readBuffer = null;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    ReadData(out readBuffer, fs, decrypt);
                }
            }
        }

        private static void ReadData(out byte[] readBuffer, FileStream fs, bool decrypt)
        {
            byte[] encryptedData;
            // Reads from the stream's current position to its end. For a freshly opened stream
            // that is the whole file.
            long dataLen = fs.Length - fs.Position;

            BinaryReader br = new BinaryReader(fs, Encoding.UTF8);
            try
            {
                encryptedData = new byte[dataLen];
                // The length is cast to int, so this path takes single files that fit in an
                // int-sized array.
                br.Read(encryptedData, 0, (int)dataLen);
                if (decrypt)
                {
                    AcpEncryptDecrypt acpSec = new AcpEncryptDecrypt();
                    readBuffer = acpSec.Decrypt(encryptedData);
                }
                else
                {
                    readBuffer = encryptedData;
                }
            }
            finally
            {
                if (br != null)
                {
                    // Disposing the BinaryReader also closes the FileStream, which ReadFile's
                    // using block then disposes again.
                    br.Dispose();
                }
            }
        }
    }
}
