using System;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Defines various Astro-centric CPS definitions
    /// </summary>
    internal static class ASTRODefinitions
    {
        /// <summary>
        /// Default Wired discovery timeout for OTAP transport in milliseconds.
        /// </summary>
        public const int DefaultWiredDiscoveryCommTimeout= 15000;

        /// <summary>
        /// Max OTAP transport size
        /// </summary>
        public const int MaxTransportPacketSize = 1400;

        /// <summary>
        /// Max LEGACY OTAP transport size - the hardcoded value matches the firmware buffer size
        /// </summary>
        public const int MaxLegacyOTAPTransportPacketSize = 1000;

        /// <summary>
        /// Max File OTAP transport size -the hardcoded value matches the firmware buffer size
        /// </summary>
        public const int MaxFileOTAPTransportPacketSize = 1400;

        /// <summary>
        /// Max File WiFi transport size -the hardcoded value matches the firmware buffer size
        /// </summary>
        public const int MaxFileWiFiTransportPacketSize = 1400;

        /// <summary>
        /// Same value as SingleInstanceEndType (0x7FC, 2044), but typed int rather than ushort.
        /// Change both together or the two limits will disagree.
        /// </summary>
        public const int EndSingleInstanceItems = 0x7FC;  // First Unused Item Type, used as a record type in record format reads

        /// <summary>
        /// Compared through System.Version, so it must stay dotted numeric parts. "06.70.00" parses
        /// as 6.70.0. A radio PSDT at or above this maps to RadioStorage.File, and anything below
        /// maps to Single_Instance.
        /// </summary>
        public const string MinimumAstroFilePSDT = "06.70.00";  // Minimum Astro PSDT version that uses file system for radio storage

        public const ushort RadAppInfoCmpType = 0x401;                      // Software Versions Cmp Item Type Nagra 0x800 
        public const ushort constEncryptedPINPSWDCmpType = 0x47E;           // Encrypted admin pin and Tuner PIN 
        public const ushort RadAppInfoCmpExtSysRelVerOffset = 72;
        public const ushort constRadProtectionInfoCmpType = 0x384;          // Radio Protecction Info CMP Item Type // custom pid using nagra values
        public const ushort FeatDescrCmpType = 0x385;
        public const ushort constMDFCmpType = 0x387;            // attempting to use a custom pid in the private range for the mDF.  This would need to be supported in primary service's hamlib
        // radio side
        public const ushort constRadioWidePin = 0x404;                      // Single Instance Radio Control Eeprom for Clear Text Admin and Tuner Pin
              //Data Configuration
        public const ushort DATA_CFG_CDA = 0x403;                           // Single Instance Radio Control Data Config
        public const ushort RadioAliasType = 0x402;                         // Single Instance Radio Alias CPG format

        public const byte HOST_VER_TYPE = 0x00;
        public const byte DSP_VER_TYPE = 0x10;
        public const byte PSDT_VER_TYPE = 0x50;
        public const byte MACE_VER_TYPE = 0x23;
        public const byte NAUT_VER_TYPE = 0x68;
        public const byte CH_VER_TYPE = 0x70;
        public const byte CPG_VER_TYPE = 0x42; //same as used for TUNE & A-CP
        public const byte CSD_VER_TYPE = 0x43; //same as used for TUNE & A-CP

        /// <summary>
        /// Every PSDT identifier below is exactly four characters. Keep new entries the same
        /// length.
        /// </summary>
        public const string PSDT_PSDT_A_ID = "PDTA";
        public const string PSDT_PSDT_B_ID = "PDTB";
        public const string PSDT_PSDT_C_ID = "PDTC";
        public const string PSDT_SECURITY_A_ID = "SECA";
        public const string PSDT_SECURITY_B_ID = "SECB";
        public const string PSDT_HOST_FIRMWARE_A_ID = "HFWA";
        public const string PSDT_HOST_FIRMWARE_B_ID = "HFWB";
        public const string PSDT_HOST_FIRMWARE_C_ID = "HFWC";
        public const string PSDT_HOST_FIRMWARE_S_ID = "HFWS";
        public const string PSDT_DSP_FIRMWARE_A_ID = "DFWA";
        public const string PSDT_DSP_FIRMWARE_B_ID = "DFWB";
        public const string PSDT_DSP_FIRMWARE_C_ID = "DFWC";
        public const string PSDT_DSP_FIRMWARE_D_ID = "DFWD";

        public const string PSDT_NAUTILUS_IMAGE_A_ID = "NTLA";
        public const string PSDT_NAUTILUS_IMAGE_B_ID = "NTLB";

        public const string PSDT_MACE_FIRMWARE_ID = "CFWI";
        public const string PSDT_MACE_FIRMWARE_C_ID = "CFWC";

        public const string PSDT_CODEPLUG_A_ID = "CPGA"; 
        public const string PSDT_CODEPLUG_B_ID = "CPGB"; 

        public const string PSDT_CPS_SUPP_A_ID = "CPSA"; 
        public const string PSDT_CPS_SUPP_B_ID = "CPSB";

        public const string PSDT_UCL_A_ID = "UCLA";
        public const string PSDT_UCL_B_ID = "UCLB";

        /// <summary>
        /// Starts and ends with '/', so a file name can be appended directly without adding a
        /// separator.
        /// </summary>
        public const string LANG_PACK_FILE_PATH = "/LANGUAGE/";
        public const string MANIFEST_EXT = ".mnf";

        /// <summary>
        /// Mirrors EndSingleInstanceItems. Keep both at the same value.
        /// </summary>
        public const ushort SingleInstanceEndType = 0x7FC; //2044
        /// <summary>
        /// Length of ISH Checksum.
        /// </summary>
        public const int IshCheckSumLength = 2;        
    }
    /// <summary>
    /// Astro Flash Partitions
    /// </summary>
    internal enum AstroPartition: byte
    {
        /// <summary>
        /// Partition not valid.
        /// </summary>
        None = 0x00,
        /*Device Partitions */
        Application = 0xD0,
        /// <summary>
        /// Values are explicit byte codes, so declaration order does not matter. Security (0xD4)
        /// sits before Ucl (0xD2) without affecting either. None (0) marks an invalid partition.
        /// </summary>
        Security = 0xD4,
        Ucl = 0xD2,
    }
}
