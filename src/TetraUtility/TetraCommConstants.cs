using System;
using System.IO;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Constants of the Tetra radios: logger names, transfer sizes and timeouts, the codeplug and
    /// flash pack layouts, memory map section names, and the folders that hold the configuration
    /// tables, the model table and the kernels (under MetaData/Tetra beside the library, where the
    /// build copies them; a caller may point them elsewhere before first use).
    /// </summary>
    public static class TetraCommConstants
    {
        // Logger names.
        public const string COMM_LOGGER_NAME = "TetraComm";
        public const string RADIO_OPERATION_PERFORMANCE_LOGGER_NAME = "TetraRadioOperationPerformance";

        // Serial line and timeouts (milliseconds).
        public const int BAUDRATE_9600 = 9600;
        public const int BAUD_RATE_SBEP = 115200;
        public const int DEFAULT_TIMEOUT = 5000;
        public const int RP_RESET_TIMEOUT = 30000;
        public const int DOWNLOAD_KERNEL_RESET_TIMEOUT = 20000;
        public const int FUK_MAX_DATA_TRANS_SIZE = 512;

        // Sizes of one SBEP read, write and erase.
        public const uint MAX_READ_SIZE = 0x400;
        public const uint MAX_WRITE_SIZE = 0x400;
        public const uint MAX_SPLIT_WRITE_SIZE = 0x400;
        public const uint MAX_COMPRESS_WRITE_SIZE = 0x800;
        public const uint MAX_ERASE_SIZE = 0x20000;

        // Kernels downloaded to a radio in boot mode.
        public const string PATRIOT_KERNEL_NAME = "patriot_kernel.s19";
        public const string PATRIOT_MINI_KERNEL_NAME = "patriot_mini_kernel.s19";
        public const string PATRIOT_RF_KERNEL_NAME = "patriot_rf_kernel.s19";
        public const string OMAP_KERNEL_NAME = "omap_kernel.s19";

        // Codeplug root block (its two-letter block ID) and the fields it holds.
        public const string FDI_ROOT_BLOCK_ID = "RT";
        public const int FDI_CP_STRUCT_VER_OFFSET = 0;
        public const int FDI_CP_DEFAULT_VER_OFFSET = 2;
        public const int FDI_CP_WORD_SIZE_PTR = 4;
        public const int FDI_CP_DWORD_SIZE_PTR = 6;
        public const int FDI_CP_MODEL_NUM_OFFSET = 8;
        public const int FDI_CP_SERIAL_NUM_OFFSET = 25;
        public const int FDI_CP_TEI_OFFSET = 36;
        public const int FDI_CP_ISSI_OFFSET = 44;
        public const int FDI_CP_HOME_MCC_OFFSET = 48;
        public const int FDI_CP_HOME_MNC_OFFSET = 50;
        public const int FDI_CP_RADIO_VER_OFFSET = 52;
        public const int FDI_CP_RPP_OFFSET = 80;
        public const int FDI_CP_RPP_OFFSET_MILAN2 = 96;
        public const int CP_RPP_SIZE = 40;

        // Gemstone codeplug image: one block under its own ID, behind a 32-byte head.
        public const ushort GEMSTONE_BLOCK_ID = 0xFFFF;
        public const uint GEMSTONE_CP_HEAD_SIZE = 32;
        public const uint CP_SECTION_ID = 0x43500000;
        public const int CP_SECTION_ID_OFFSET = 0;
        public const int CP_IMAGE_SIZE_OFFSET = 4;
        public const int CP_IMAGE_VERSION_ID_OFFSET = 8;
        public const string CP_HEAD_SIGNATURE = "CPIMG01";
        public const int CP_MODEL_TYPE_OFFSET = 16;
        public const int CP_VERSION_OFFSET = 20;
        public const uint GEMSTONE_RADIO_CP_START_ADDRESS = 0x00400000;
        public const uint GEMSTONE_IMAGE_HEADER_SIZE = 32;
        public const uint GEMSTONE_REGION_LENGTH_OFFSET = 4;
        public const uint GEMSTONE_KERNEL_HEADER = 0x100;
        public const uint SECTION_ID_OFFSET = 0;

        // Product lines.
        public static readonly string[] GEMSTONE_PLATFORM_PRODUCT_LIST = { "GEMSTONE", "SNOWFLAKE" };
        public static readonly string[] MILAN2_RADIO_PRODUCT_LIST = { "MILAN2" };

        // Release ID: the block without flash pack info, and the one with it (room for 39 pack
        // entries).
        public const uint RELEASE_ID_SIZE_WITHOUT_FP = 116;
        public const uint RELEASE_ID_SIZE_WITH_FP = 336;

        // Flash packs of Gemstone BMP radios: 128 slots of 64 KB, each image behind a 32-byte
        // header that carries its ID and size.
        public const uint FLASHPACK_START_ADDRESS = 0x01000000;
        public const uint FLASHPACK_SLOT_SIZE = 0x10000;
        public const int FLASHPACK_SLOTS_NUMBER = 128;
        public const uint FLASHPACK_END_ADDRESS = FLASHPACK_START_ADDRESS + FLASHPACK_SLOT_SIZE * FLASHPACK_SLOTS_NUMBER - 1;
        public const uint FLASHPACK_IMAGE_HEADER_SIZE = 32;
        public const uint FLASHPACK_IMAGE_ID = 0x46500000;
        public const uint FLASHPACK_IMAGE_SIZE_OFFSET = 4;
        public const uint LocalLanguagePackSize = 0x20000;

        // Memory map section names (MemMapConfig.xml) and the regions an erase names.
        public const string MEM_MAP_CP_SECTION = "CP";
        public const string MEM_MAP_FW_SECTION = "FW";
        public const string MEM_MAP_KEY_SECTION = "KEY";
        public const string MEM_MAP_RELEASEID_SECTION = "ReleaseID";
        public const string MEM_REGION_CODEPLUG = "Codeplug";
        public const string MEM_REGION_SOFTWARE = "Software";
        public const string MEM_REGION_ENTIRE = "Entire";

        /// <summary>
        /// The byte order code a flash report's signature gives for an Intel (little-endian)
        /// image.
        /// </summary>
        public const int EBO_INTEL = 0;

        /// <summary>
        /// The part of a disk's plug-and-play ID that marks a radio in mass-storage mode.
        /// </summary>
        public const string MASS_STORAGE_PNP_STRING = "USBSTOR\\DISK&VEN_PRITATRO";

        // The user options the Tetra code reads.
        public const string OPTIONS_SERVICE_SECTION = "Service";
        public const string OPT_FORCE_HWID = "ForceHwID";
        public const string OPT_HWID_VALUE = "HwIDValue";
        public const string OPT_CPS_TEST_MODE = "CPSTestMode";

        private static readonly string TetraMetaDataDir =
            Path.Combine(Path.GetDirectoryName(typeof(TetraCommConstants).Assembly.Location), "MetaData", "Tetra");

        /// <summary>
        /// The folder of the configuration tables CommConfigManager loads.
        /// </summary>
        public static string CommConfigDir { get; set; } = Path.Combine(TetraMetaDataDir, "comm_config");

        /// <summary>
        /// The folder of model_table.xml.
        /// </summary>
        public static string ModelTableDir { get; set; } = Path.Combine(TetraMetaDataDir, "model_table");

        /// <summary>
        /// The folder of the kernels downloaded to radios in boot mode.
        /// </summary>
        public static string CommKernelDir { get; set; } = Path.Combine(TetraMetaDataDir, "comm_kernel");

        /// <summary>
        /// The folder where flash region backups are written.
        /// </summary>
        public static string FlashRegionBackupDir
        {
            get { return _flashRegionBackupDir ?? Path.Combine(FileSystem.BinDir, "FlashRegionBackup"); }
            set { _flashRegionBackupDir = value; }
        }

        private static string _flashRegionBackupDir;

        /// <summary>
        /// True when the user options switch the CPS into test mode.
        /// </summary>
        public static bool IsCPSInTestMode()
        {
            return OptionsDatabaseSingleton.Instance.GetValue2Bool(OPTIONS_SERVICE_SECTION, OPT_CPS_TEST_MODE, false);
        }
    }
}
