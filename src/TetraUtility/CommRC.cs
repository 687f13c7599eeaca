namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// Return codes of the Tetra operations. The code's name is the error ID of the exception
    /// that reports it (CCustomException), so each code keeps one name; the spellings of success,
    /// of a generic failure and of an invalid parameter share one value.
    /// </summary>
    public enum CommRC
    {
        NO_ERROR = 0,
        OK = NO_ERROR,
        SUCCESS = NO_ERROR,
        NoError = NO_ERROR,

        GENERIC_ERROR,
        Generic = GENERIC_ERROR,
        GenericError = GENERIC_ERROR,
        Error = GENERIC_ERROR,
        FAIL = GENERIC_ERROR,

        INVALID_PARAM,
        INVALID_PARAMETER = INVALID_PARAM,
        INVALID_INPUT_PARAM = INVALID_PARAM,

        // Arguments and input data.
        ArgumentError,
        InputError,
        PARAMETER_FAIL,
        RX_INVALID_PARAMETERS,
        DataInvalid,
        DataCorrupted,
        MissingBytes,
        InvalidAddress,
        INVALID_OFFSET,
        INVALID_BYTE_ORDER,
        INVALID_HWID,
        INVALID_TEI_INFO,
        INVALID_DEVICE_STATE,
        INVALID_MEMORY_IMAGE,
        INVALID_FLASH_IMAGE_FORMAT,
        INVALID_LANGUAGE_PACK,
        ImageFormatWrong,
        CPInvalid,
        SecurityInvalid,
        CMDLINE_MODEL_TYPE_UNKNOWN,
        SOFTWARE_NAME_INVALID,
        NOT_INITIALIZED,

        // Operations the radio or the library does not offer.
        NOT_SUPPORTED,
        UNSUPPORTED_OPERATION,
        CommandNotSupported,
        OPERATION_NOT_RECOGNIZED,
        CI_NOT_IMPLEMENTED,
        RP_NOT_SUPPORTED,
        _METHOD_NOT_SUPPORTED,
        _IGN_SW_OTA_USE_DM_SWITCH,
        _KEASA_EMERGENCY_ON,
        FlashTetraDevice_NoCommandLoadedIntoTool,
        RADIO_DOES_NOT_SUPPORT_FLASH_PACK,

        // Communication.
        COMM_ERROR,
        COMM_BUFFER_TOO_SHORT,
        Comm_ERR_RECEIVED_LENGTH_BEYOND_EXPECTED,
        NO_CONNECTION,
        ErrorOpenDevice,
        FATAL_PNP_FAILURE,
        RADIO_BUSY,
        ACCESSORY_UNAVAILABLE,
        TERMINAL_DEVICE_RT_LOW_BATTERY,
        TURN_OFF_RADIO_FAILURE,
        TheRadioShouldBeInMSMode,
        OperationCanceled,
        READ_CANCEL,
        READ_ERROR,
        GoodNoDataBlock,
        RP_RADIO_BOOT_RUN,
        RP_RADIO_SERVICE_RUN,

        // SBEP messages.
        SBEP_COMM_ERROR,
        SBEP_INVALID_COMMAND,
        SBEP_INVALID_MSG,
        SBEP_INVALID_SWFILE,
        SBEP_NO_DATA,
        SBEP_SENSE_AT_ERROR,
        SBEP_SERIAL_PORT_INACTIVE,

        // Flash, FDT and FDI.
        READ_FDT_ERROR,
        WRITE_FDT_ERROR,
        FDT_CORRUPTED,
        FDI_ERROR,
        FDIException = FDI_ERROR,
        PDV2_MULTIPLE_CODEPLUG_IMAGES,
        PDV2_MULTIPLE_KEY_IMAGES,
        CP_AUTH_FAIL,
        FileError,
        RadioImageCopyFailed,
        BackupRegionFileFail,
        LoadRegionFileFail,
        LoadRegionImageFail,
        ReadRegionFileFail,
        ReadRegionImageFail,

        // Release ID and flash packs.
        FP_RELEASE_ID_IMAGE_ERROR,
        PROGRESS_RELEASE_ID_INVALID,
        RELEASE_ID_PARSE_ERROR,
        ReleaseIDExceptionFailed,
        ParseReleaseIDExceptionFailed,
        FLASHPACK_AREA_EXCEEDED,
        WriteLPFailed,
        FailParseLLPFileErrCode,
        FailParseHuffmanLLPErrCode,
        FailParseHuffmanFileErrCode,
        FailBuildLLPFileErrCode,

        // Pictures of mass-storage radios.
        RadioProfilePathIsEmpty,
        RadioJpgFileTooLarge,
        RadioJpgFolderNotExist,
        RadioJpgNotEnoughDiskSpace,
        RadioJpgZipFileNotFound
    }
}
