using System;

namespace Pritatro.Common.Communication.CommonFile
{
    /// <summary>
    /// Object hold file header
    /// </summary>
    public class CodeplugCommFileHeader
    {
        /// <summary>
        /// Codeplug version
        /// </summary>
        public byte HeaderVer { internal get; set; }
        /// <summary>
        /// Information level of the file body
        /// </summary>
        public InfoLevel Level { internal get; set; }
        /// <summary>
        /// It is a full codeplug file or a delta codeplug file
        /// </summary>
        public FullDeltaCodeplug FullDelta { internal get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public CodeplugCommFileHeader()
        {
            // Defaults describe a full codeplug at the current common-file version with a
            // type-level body. Each value is packed as one byte, so enum values must fit in 0–255.
            FullDelta = FullDeltaCodeplug.Full;
            HeaderVer=CommFileConstants.CommonFileVersion;
            Level=InfoLevel.TypeLevelChangeDisc;
        }
    }
}
