using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One file of an Astro language pack: its source in the encrypted pack, its place under
    /// /LANGUAGE/ on the radio, and the warning left by the last write.
    /// </summary>
    [Serializable]
    public class AstroFilePackInfo : LanguagePackBase
    {
        /// <summary>
        /// Kind of file in a language pack.
        /// </summary>
        public enum LanguagePackType
        {
            LPXML,
            MNF,
            Manifest = MNF,
        }

        public string sourceFilePath;

        /// <summary>
        /// Identifier of the file inside the pack XML.
        /// </summary>
        public string sourceFileId;

        /// <summary>
        /// Encrypted local file the content is taken from.
        /// </summary>
        public string encFileName;

        /// <summary>
        /// File name under /LANGUAGE/ on the radio.
        /// </summary>
        public string radioFilePath;

        public uint radioFileSize;

        public LanguagePackType fileType;

        public string languageUpgradeType;

        public bool isFlashPortUpgradeLP;

        public int warningOTAPErrorCode;

        public string warningOTAPErrorId;
    }
}
