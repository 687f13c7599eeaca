using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using AcpCryptoLib;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Plans a language pack update of an Astro radio. The source is an encrypted pack XML
    /// (lpack: optional model and cpVersion attributes, data/file elements with an id, a filename
    /// and a Base64 payload); its manifest is the encrypted file of the same name with the .mnf
    /// extension beside it. From the packs the radio holds and its free space, the engine decides
    /// which files to write, which old ones to delete and in which order.
    /// </summary>
    public class LPEngine
    {
        /// <summary>
        /// Upgrade type that removes the radio's packs.
        /// </summary>
        public const string DeleteUpgradeType = "Delete";

        /// <summary>
        /// Upgrade type that writes the packs in the new format beside the old ones.
        /// </summary>
        public const string NewFormatUpgradeType = "New";

        private const string ManifestExtension = ".mnf";

        private readonly string m_ModelId;
        private readonly string m_ModelType;
        private readonly string m_SourcePath;
        private readonly string m_LanguageUpgradeType;
        private XmlDocument m_PackDocument;

        public LPEngine(string modelId, string modelType, string sourcePath, string languageUpgradeType)
        {
            m_ModelId = modelId ?? string.Empty;
            m_ModelType = modelType;
            m_SourcePath = sourcePath;
            m_LanguageUpgradeType = languageUpgradeType;
        }

        /// <summary>
        /// Warning for the first pack after the update: COMM_ERROR_CODEPLUG_UPDATING_LP_INSUFFICIENT_SPACE
        /// when the old packs had to go before the new ones fit, so that the radio was without packs
        /// for a while; 0 otherwise.
        /// </summary>
        public CommonCommunicationErrorCode warningOTAPMessage { get; private set; }

        /// <summary>
        /// Fills the packs to delete (radio files) and to write (pack files and the manifest) and
        /// tells in which order.
        /// </summary>
        public LPUpdateType PrepareWriteRadioLanguagePack(DeviceInfo deviceInfo, LanguagePackData radioLPInfo,
            out LanguagePackData lpToBeDeleted, out LanguagePackData lpToBeWritten, bool isFlashPortUpgradeLP)
        {
            lpToBeDeleted = new LanguagePackData { ModelType = m_ModelType };
            lpToBeWritten = new LanguagePackData { ModelType = m_ModelType };
            List<AstroFilePackInfo> radioFiles = radioLPInfo.LanguagePacks.OfType<AstroFilePackInfo>().ToList();
            AstroFilePackInfo radioManifest = radioFiles.FirstOrDefault(IsManifest);

            if (string.Equals(m_LanguageUpgradeType, DeleteUpgradeType, StringComparison.OrdinalIgnoreCase))
            {
                foreach (AstroFilePackInfo file in radioFiles)
                {
                    lpToBeDeleted.LanguagePacks.Add(RadioFile(file));
                }
                return LPUpdateType.DeleteLP;
            }

            XmlElement pack = LoadPack().DocumentElement;
            CheckPackFitsRadio(pack, deviceInfo);

            long needed = 0;
            foreach (XmlElement file in pack.SelectNodes("data/file").OfType<XmlElement>())
            {
                XmlNode fileName = file.SelectSingleNode("filename");
                XmlNode payload = file.SelectSingleNode("payload");
                if (fileName == null || payload == null)
                {
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.CLP_MANIFEST_INFORMATION_FAILED);
                }
                lpToBeWritten.LanguagePacks.Add(PackFile(AstroFilePackInfo.LanguagePackType.LPXML, fileName.InnerText, file.GetAttribute("id"), m_SourcePath, isFlashPortUpgradeLP));
                needed += (payload.InnerText.Trim().Length / 4) * 3;
            }

            string manifestPath = Path.ChangeExtension(m_SourcePath, ManifestExtension);
            if (!File.Exists(manifestPath))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.LanguageFilePackNotFound);
            }
            AstroFilePackInfo manifest = PackFile(AstroFilePackInfo.LanguagePackType.MNF, Path.GetFileName(manifestPath), null, manifestPath, isFlashPortUpgradeLP);
            manifest.radioFilePath = radioManifest == null ? null : radioManifest.radioFilePath;
            lpToBeWritten.LanguagePacks.Add(manifest);
            needed += new FileInfo(manifestPath).Length;

            if (string.Equals(m_LanguageUpgradeType, NewFormatUpgradeType, StringComparison.OrdinalIgnoreCase))
            {
                return LPUpdateType.WriteNewLP;
            }

            // Files written under a name the radio has replace it; the other packs are old.
            HashSet<string> newNames = new HashSet<string>(lpToBeWritten.LanguagePacks.Cast<AstroFilePackInfo>().Select(p => p.sourceFilePath), StringComparer.OrdinalIgnoreCase);
            long replaced = radioFiles.Where(f => newNames.Contains(f.radioFilePath)).Sum(f => (long)f.radioFileSize)
                + (radioManifest == null ? 0 : radioManifest.radioFileSize);
            List<AstroFilePackInfo> oldFiles = radioFiles.Where(f => !IsManifest(f) && !newNames.Contains(f.radioFilePath)).ToList();
            long freed = oldFiles.Sum(f => (long)f.radioFileSize);
            long available = radioLPInfo.AvailableSpace + replaced;
            foreach (AstroFilePackInfo oldFile in oldFiles)
            {
                lpToBeDeleted.LanguagePacks.Add(RadioFile(oldFile));
            }

            if (needed > available + freed)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_UPDATING_LP_INSUFFICIENT_SPACE);
            }
            if (oldFiles.Count == 0)
            {
                return LPUpdateType.WriteLP;
            }
            // A flashport upgrade has replaced the firmware the old packs were made for.
            if (isFlashPortUpgradeLP)
            {
                return LPUpdateType.DeleteOldAndWriteLP;
            }
            if (needed <= available)
            {
                return LPUpdateType.WriteLPAndDeleteOld;
            }
            warningOTAPMessage = CommonCommunicationErrorCode.COMM_ERROR_CODEPLUG_UPDATING_LP_INSUFFICIENT_SPACE;
            return LPUpdateType.DeleteOldAndWriteLP;
        }

        /// <summary>
        /// Lets go of the decrypted pack.
        /// </summary>
        public void Cleanup()
        {
            m_PackDocument = null;
        }

        private XmlDocument LoadPack()
        {
            if (m_PackDocument == null)
            {
                try
                {
                    m_PackDocument = new AcpXMLEncryptDecrypt().DecryptXMLFile(m_SourcePath);
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("Language pack {0} cannot be read: {1}", m_SourcePath, ex.Message);
                    throw new CommonCommunicationException(CommonCommunicationErrorCode.LanguageFilePackNotFound);
                }
            }
            return m_PackDocument;
        }

        /// <summary>
        /// A pack made for a model (by model number prefix or model type) goes only to that model,
        /// and one made for a codeplug version needs at least that version on the radio.
        /// </summary>
        private void CheckPackFitsRadio(XmlElement pack, DeviceInfo deviceInfo)
        {
            string model = pack.GetAttribute("model");
            if (model.Length > 0 && !m_ModelId.StartsWith(model, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(model, m_ModelType, StringComparison.OrdinalIgnoreCase))
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.DEVICE_MISMATCH);
            }
            string cpVersion = pack.GetAttribute("cpVersion");
            if (cpVersion.Length > 0 && deviceInfo != null
                && VersionComparator.CompareVersions(deviceInfo.CodeplugVersion, cpVersion) < 0)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.CODEPLUG_VERSION_MISMATCH);
            }
        }

        private AstroFilePackInfo PackFile(AstroFilePackInfo.LanguagePackType type, string name, string id, string encFileName, bool isFlashPortUpgradeLP)
        {
            return new AstroFilePackInfo
            {
                fileType = type,
                sourceFilePath = name,
                sourceFileId = id,
                encFileName = encFileName,
                languageUpgradeType = m_LanguageUpgradeType,
                isFlashPortUpgradeLP = isFlashPortUpgradeLP,
            };
        }

        private static AstroFilePackInfo RadioFile(AstroFilePackInfo file)
        {
            return new AstroFilePackInfo
            {
                fileType = IsManifest(file) ? AstroFilePackInfo.LanguagePackType.MNF : AstroFilePackInfo.LanguagePackType.LPXML,
                radioFilePath = file.radioFilePath,
                radioFileSize = file.radioFileSize,
            };
        }

        private static bool IsManifest(AstroFilePackInfo file)
        {
            return string.Equals(Path.GetExtension(file.radioFilePath), ManifestExtension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
