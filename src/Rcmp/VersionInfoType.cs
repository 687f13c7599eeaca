namespace Pritatro.Common.Communication.Rcmp
{
    /// <summary>
    /// The type byte of a VERSION request. The FPGA versions lie between
    /// RCMP_CHANNEL_BOARD_FPGA_VERSION and RCMP_GPS_BOARD_APPLICATION_FPGA_VERSION.
    /// </summary>
    public enum VersionInfoType : byte
    {
        HostVersion = 0x00,
        ExtendedHostVersion = 0x01,
        DspAppId = 0x02,
        TuneVersion = 0x03,
        BBFsuiteVersion = 0x04,
        MaceFlashVersion = 0x05,
        CommonFlash = 0x06,
        OSPApplet = 0x07,
        ConnectionMethodSupport = 0x08,
        RemoteSoftwareUpgradeCapability = 0x09,
        SecurityVersion = 0x0A,
        AppSysVersion = 0x0B,

        OptionBoardName = 0x20,
        OptionBoardHardwareType = 0x21,
        OptionBoardHostVersion = 0x22,
        OptionBoardFlashHostVersion = 0x23,
        OptionBoardFlashImageType = 0x24,
        ConBoardHardwareType = 0x25,
        ConBoardHostVersion = 0x26,
        MaceHardwareType = 0x27,
        MaceHardwareVersionType = 0x28,

        BootloaderVersion = 0x30,
        BootBuildId = 0x31,
        L3BootloaderVersion = 0x35,

        CodeplugVersion = 0x42,
        CodeplugStructureVersion = 0x43,
        /// <summary>
        /// Flash size of the platform; the reply's first byte is a FlashSizeType.
        /// </summary>
        RCMP_GET_CODE_PLUG_SIZE = 0x44,

        PsdtVersion = 0x50,
        ConfigurationVersion = 0x51,
        KernelVersion = 0x52,

        RCMP_CHANNEL_BOARD_FPGA_VERSION = 0x60,
        FpgaControllerAlternativeVersion = 0x61,
        FpgaControllerFactoryVersion = 0x62,
        FpgaWirelineActiveVersion = 0x63,
        FpgaWirelineAlternativeVersion = 0x64,
        RCMP_GPS_BOARD_APPLICATION_FPGA_VERSION = 0x65,
        /// <summary>
        /// Bit 0 of the reply's first byte tells whether DSP is enabled.
        /// </summary>
        RCMP_COMPANDER_BOARD_FPGA_VERSION = 0x66,
        /// <summary>
        /// Bit 0 of the reply's first byte tells whether DTP is enabled.
        /// </summary>
        RCMP_RADIO_DISPLAY_CAPABILITY_INDICATION = 0x67,

        // Other spellings used by the callers
        VersionIdent = HostVersion,
        ConfigVersionIdent = CodeplugVersion,
        BootloadVersion = BootloaderVersion,
        CLLCapability = RemoteSoftwareUpgradeCapability,
        PlatformType = RCMP_GET_CODE_PLUG_SIZE,
        FpgaControllerActiveVersion = RCMP_CHANNEL_BOARD_FPGA_VERSION,
        FpgaWirelineFactoryVersion = RCMP_GPS_BOARD_APPLICATION_FPGA_VERSION,
        DSPCapability = RCMP_COMPANDER_BOARD_FPGA_VERSION,
        DTPCapability = RCMP_RADIO_DISPLAY_CAPABILITY_INDICATION,
    }
}
