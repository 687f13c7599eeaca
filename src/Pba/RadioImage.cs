using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritatro.Common.Communication.Pba
{
    /// <summary>
    /// One image of a device update: a local file and the kind of radio content it holds. The
    /// families derive from it to add what their update needs.
    /// </summary>
    [Serializable]
    public class RadioImage
    {
        /// <summary>
        /// Kind of content an update image holds.
        /// </summary>
        public enum UpdateFileType
        {
            // PCR partitions and files
            PSDT,
            CPG,
            TUN,
            SEC,
            UCL,
            PSDTFile,
            Security_Partition_SECA,
            CP_Partition_Backup_TUNA,
            CP_Partition_CPGA,
            User_Configurable_Data_Partition_UCLA,
            FTL,
            RawNAND,
            FsFile,
            SYSTEM,
            FILESYSTEM_CA,
            APPCODEPLUGIN,
            APPSECURITY,
            RTTAPPTUNING,
            APPFEATURES,
            INDUS_APP,
            DSP,
            FM_DSP,
            VCTCXODSP,
            ANALOG_FPGA,
            WIFI_FPGA,
            PPP_FW,
            PSMARKER,
            IDENTITY_DIGEST,
            DEFAULT_APP_CODEPLUGIN,
            DEFAULT_APP_CP_AND_SECURE_CP,
            PSD_IMAGE,
            DSP_IMAGE,
            CPG_IMAGE,
            RAP_IMAGE,
            SEC_IMAGE,
            TUN_IMAGE,
            UCL_IMAGE,

            // Astro components
            ASTRO_TOPOLOGY_FLAG,
            RAM_DOWNLOADER,
            ASTRO_DSP,
            ASTRO_PDT,
            ASTRO_FPGA,
            ASTRO_APP,

            // Tetra files
            FLASH_STRAP,
            SOFTWARE_FIRMWARE,
            COMMON,
            FS,
            SW,
            Sw = SW,
            EXT,
            UPDATE_FILE_TYPE_CPS_FILE,

            // The PCR partitions under their long names
            MainPSDataFile = PSDT,
            SecDataFile = SEC,
            TunerXPCode = TUN,
            CodePlugDataFile = CPG,
            ClearListPartition = UCL,
        }

        /// <summary>
        /// Local file that holds the image.
        /// </summary>
        public string FilePath { get; set; }

        public UpdateFileType FileType { get; set; }

        /// <summary>
        /// First and last radio address the image covers.
        /// </summary>
        public int StartAddress { get; set; }

        public int EndAddress { get; set; }

        /// <summary>
        /// Returns the first image of the given type in the list, or null when there is none.
        /// </summary>
        public static RadioImage GetImageFromList(List<RadioImage> images, UpdateFileType fileType)
        {
            return images.FirstOrDefault(image => image.FileType == fileType);
        }
    }
}
