namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The command passed to a Tetra sequence manager's GeneralOperation. Each sequence manager
    /// spells some commands its own way; the spellings of one command share its value, so one code
    /// reaches every manager that serves it.
    /// </summary>
    public enum TetraGeneralCommandCode
    {
        SWITCH_MODE = 0,
        SwitchMode = SWITCH_MODE,
        Switch = SWITCH_MODE,
        SWITCH_MODE_NOWAIT = SWITCH_MODE,
        RpSwitchModeNoWait = SWITCH_MODE,
        OPEN_PIPE,
        OpenPipe = OPEN_PIPE,
        Open_Pipe_Device = OPEN_PIPE,
        RpOpenChannel = OPEN_PIPE,
        CLOSE_PIPE,
        ClosePipe = CLOSE_PIPE,
        Close_Pipe_Device = CLOSE_PIPE,
        RpCloseChannel = CLOSE_PIPE,
        RESET_RADIO_TO_PROG,
        Reset_Radio_To_Prog_Mode = RESET_RADIO_TO_PROG,
        RESTORE_PDV2_RADIO,
        Restore = RESTORE_PDV2_RADIO,

        // AT-command radios.
        SEND_AT_COMMAND,
        GET_BATTERY_STATUS,
        GET_RADIO_MODE,
        GET_EMERGENCY_STATUS,
        GET_MANUINFO,
        GET_DMS,
        ERASE_DMS,
        CHANGE_DMS_ACCESS_CODE,

        // RP (remote programming) commands.
        RP_SETSTATE,
        RP_INDICATION,
        RpGetIndication = RP_INDICATION,
        RP_TERMINALID,
        RpGetTerminalId = RP_TERMINALID,
        RP_VERSIONINFO,
        RpGetVersionInfo = RP_VERSIONINFO,
        RP_VERREQREPLY,
        RpVersionRequestReply = RP_VERREQREPLY,

        // Keys, language packs and boot state.
        ERASE_KEYS,
        WRITE_KEYS,
        READ_KEYS,
        VERIFY_LP,
        READ_BOOT_READY_STATUS,
        AR,
        DR,

        // Flash description table.
        BEGIN_UPDATE_FDT,
        END_UPDATE_FDT,
        MIGRATE_FDT,
        GET_FDT_INFO,
        TEST_FDT_CMD,
        TestFDT = TEST_FDT_CMD,
        ReadFDT,
        WriteFDT,
        EraseFDT,
        BackupFDT,
        RestoreFDT,
        UpdateFDT,

        // Virtual-address and mass-storage radios.
        CleanCorruptFlag,
        SetCorruptFlag,
        ReadRadioFlashPackInfo,
        ReadHWPlatformInfo,
        FlashRegionOperation,
        QuerySBEP,
        GetPictures,
        PushPictures
    }
}
