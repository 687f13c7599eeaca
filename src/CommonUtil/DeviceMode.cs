namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The mode a radio runs in. Each radio line names its modes its own way; the spellings of one
    /// mode share its value. The SBEP modes 1006 and 1007 carry their number. RP_DEVICE_MODE_*
    /// values are also reached by casting an RPTerminalStatus.
    /// </summary>
    public enum DeviceMode
    {
        UNKNOWN = 0,
        Unknown = UNKNOWN,
        UNKNOWN_MODE = UNKNOWN,
        DEVICE_MODE_UNKOWN = UNKNOWN,
        RP_DEVICE_MODE_UNKNOWN = UNKNOWN,
        INVALID,

        // USB discovery modes.
        APP,
        KERNEL,
        UPGRADE,
        MASS_STORAGE,
        MassStorage = MASS_STORAGE,
        MassStorageMode = MASS_STORAGE,
        ANALOG_MODE,
        DIGITAL_MODE,
        MSN,
        VSTAR,

        // AT-command radio modes.
        ProgrammingMode,
        NormalMode,
        TbMode,
        OTAProgMode,
        TrustedAuthMode,

        // Mass-storage radio modes.
        CLS,
        General,
        PowerOff,
        WUP,

        // SBEP radio modes. A radio that answers SBEP is in CPS mode, which the device creators
        // call APP.
        CPS = APP,
        DEVICE_MODE_CPS = CPS,
        DEVICE_MODE_CPSRO = WUP + 2,
        DEVICE_MODE_CPSWD,
        SBL,
        FTM,

        // RP radio modes.
        RP_DEVICE_MODE_BOOT,
        RP_DEVICE_MODE_CALIB,
        RP_DEVICE_MODE_DATA,
        RP_DEVICE_MODE_NORMAL,
        RP_DEVICE_MODE_SERVICE,

        DEVICE_MODE_1006 = 1006,
        DEVICE_MODE_1007 = 1007
    }
}
