using System;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// A PCR language pack, as the radio lists it or as a PBA carries it for writing.
    /// </summary>
    [Serializable]
    public class PcrLanguagePackInfo : LanguagePackBase
    {
        /// <summary>
        /// Pack identifier, for example "en-us".
        /// </summary>
        public string PackID { get; set; }

        public string Name { get; set; }

        public uint Size { get; set; }

        public uint MajorVersion { get; set; }

        public uint MinorVersion { get; set; }

        /// <summary>
        /// Local file that holds the pack to write.
        /// </summary>
        public string PackFilePath { get; set; }
    }
}
