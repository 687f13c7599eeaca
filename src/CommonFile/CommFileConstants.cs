using System;

namespace Pritatro.Common.Communication.CommonFile
{
    #region CommonFile Constants
    /// <summary>
    /// Constants that deal with header size of the common file
    /// </summary>
    /*!
     * \class CommFileConstants
     * \brief Constants that deal with header size of the common file.
     */
    static internal class CommFileConstants
    {
        // Length of the Common File version
        public const byte HeaderVerLength = 1;
        // Length of the Info Level
        public const byte LevelLength = 1;
        // Length of the Common File in bytes
        public const byte HeaderLength = 3;
        // Length of Checksum
        public const byte Crc32Length = 4;
        // Length of ISH type in bytes
        public const byte IshTypeLength = 2;
		//Length of ISH id in bytes
        public const byte IshIDLength = 2;
        //Length of Counter ISH type counter in bytes
        public const byte CounterLength = 4;
        //Length of Item in bytes
        public const byte ItemLength = 2;
        // Common File version
        public const byte CommonFileVersion = 0x10;
        // Length of Part Id
        public const byte PartIdLength = 2;
        //Length of plucking code part id marker
        public const byte PartIdMarkerLength = 2;
        //part id marker
        public const UInt16 PartIdMarker = 0xFFFF;
    }
    #endregion CommFileConstants

    #region Constants
    /// <summary>
    /// Common file error reasons
    /// </summary>
    /*!
     * \class CommonFileErrorReasons
     * \brief Constants that defines the common file error reasons.
     */
    internal enum CommonFileErrorReasons
    {
        /// <summary>
        /// Raised when the checksum stored in the file's Crc32Length bytes does not match the one
        /// computed over the data.
        /// </summary>
        CommonFileInvalidCrc32,
        CommonFileInvalidFileLength,
        CommonFileInvalidCodeplugDataLength,
        CommonFileInvalidItemDataLength,

        /// <summary>
        /// Raised when the version byte in the header is not CommonFileVersion.
        /// </summary>
        CommonFileInvalidCommonFileVersion,

        /// <summary>
        /// Raised when decompressing the file contents with FastLZ fails.
        /// </summary>
        Communication_Compression_FASTLZ_Decompress_Failed
    }
    #endregion Constants

    #region Enums

    /// <summary>
    /// Defines the info level supported. 
    /// </summary>
    /// <remarks>
    /// Maximum of 4 levels are supported.
    /// </remarks>
    public enum InfoLevel : byte
    {
        /// <summary>
        /// Values are the byte written to the level field of the header, LevelLength bytes wide;
        /// 0x01 is not defined here.
        /// </summary>
        None = 0x00,
        TypeLevelChangeDisc = 0x02,
        ItemLevelChangeDisc = 0x03,
        /// <summary>
        /// Highest level defined here, carrying the codeplug data itself.
        /// </summary>
        CodeplugData = 0x04,

        // Other spellings used by the callers: the level that carries the data of all partitions
        ALL = CodeplugData,
        Partitions = CodeplugData,
    }

    /// <summary>
    /// Defines whether the information is for the full or delta codeplug.
    /// </summary>
    public enum FullDeltaCodeplug : byte
    {
        /// <summary>
        /// Stored as a byte, so these values must stay within 0 to 255.
        /// </summary>
        Full   = 0x00,
        Delta = 0x01,

        // Other spellings used by the callers
        FULL_CODEPLUG = Full,
        DELTA_CODEPLUG = Delta,
    }

    #endregion Enums
}
