/*
 * Lists the steps of reading, writing, flashing and Tetra programming in one enum; every member
 * after AllStatus takes an implicit number in declaration order, and a few alias names share a
 * value.
 */
namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The step a long operation reports with its progress. AllStatus (0, the default) stands for
    /// no particular step.
    /// </summary>
    public enum ProgressStatus
    {
        /// <summary>
        /// All later numbers are implicit, so inserting or reordering a member shifts the value of
        /// every member after it, and any step kept as a number would then name a different step.
        /// </summary>
        AllStatus = 0,
        /// <summary>
        /// An alias takes no number of its own: ReadStarted follows it as 0 + 1 = 1.
        /// </summary>
        STATUS_ALL = AllStatus,

        // Generic read and write steps.
        ReadStarted,
        ReadSingleStart,
        ReadMem,
        ReadImage,
        ReadingImageCompleted,
        ReadFinished,
        ReadCPDone,
        ReadLLPStart,
        ReadLLPDone,
        WriteStarted,
        WriteRunning,
        WRITING,
        WriteMem,
        WriteImage,
        /// <summary>
        /// WRITE_IMAGE shares WriteImage's value of 14, counting up from ReadStarted = 1, and
        /// WriteFS continues from it as 15.
        /// </summary>
        WRITE_IMAGE = WriteImage,
        WriteFS,
        WriteSW,
        WriteCPDone,
        WriteFlashDone,
        WriteMandatoryFPDone,
        WriteNewLLPDone,
        EraseFlashDone,
        UpdateLPDone,
        UpgradeFWCPDone,
        Uploading,
        PreparingToDownload,
        DownloadSoftware,
        BootCommit,
        FINALISING,
        Done,

        // Radio image and PCR steps.
        RadioImageRead,
        RadioImageWrite,
        RadioReadIdentifyRadioModel,
        RadioReadResult,
        PCRReadingImage,
        PCRWriting,
        ProgressStatus_WriteLanguagePack,
        ProgressStatus_WriteTTSLanguangPack,
        ProgressStatus_WriteVoiceAnnouncementFiles,
        ProgressStatus_WriteSensorSettingsFiles,

        // Flash file upgrade steps.
        FlashFileLoadFile,
        FlashFileTopology,
        FlashFileFileEraseProgress,
        FlashFileFileCopyingFilePath,
        FlashFileFileCopyingFilePathASTRO_APP,
        FlashFileFileCopyingFilePathASTRO_DSP,
        FlashFileFileCopyingFilePathASTRO_FPGA,
        FlashFileFileCopyingFilePathASTRO_PDT,
        LanguagePackLoadFile,
        LanguagePackUpdateIndeterminate,
        LanguagePackUpdateFinished,

        // Tetra programming steps.
        PROG_AUTHENTICATION,
        PROG_AUTHENTICATION_DONE,
        PROG_READ_INFO,
        PROG_WR_INFO,
        PROG_READ_CP,
        PROG_CODEPLUG_ERASE,
        PROG_CP_NAME,
        PROG_CP_DONE,
        PROG_BOOT_FILE,
        PROG_BOOT_DONE,
        PROG_FPGA_FILE,
        PROG_FPGA_DONE,
        PROG_FW_FILE,
        PROG_FW_DONE,
        PROG_LANGUAGE_FILE,
        PROG_LANGUAGE_DONE,
        PROG_LP_HEADER,
        PROG_LP_DONE,

        // Tetra flash steps.
        STATUS_READ_CP,
        STATUS_READ_FLASHPACK,
        STATUS_READ_FLASHPACK_FIRST_POP,
        STATUS_WRITE_CPDATA,
        STATUS_WRITE_FLASHPACK,
        STATUS_WRITE_FLASHPACK_LLP_ONLY,
        STATUS_WRITE_FLASHSTRAP,
        STATUS_WRITE_SWFILE,
        STATUS_WRITE_KEYS,
        STATUS_ERASE_CPDATA,
        STATUS_ERASE_SWFILE,
        STATUS_EARSE_KEYS,
        /// <summary>
        /// Adding a new step after this last member leaves every existing value unchanged.
        /// </summary>
        STATUS_END_UPDATE_FDT
    }
}
