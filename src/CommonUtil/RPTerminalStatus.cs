namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The state a terminal reports in an RP indication. The sequence managers turn it into a
    /// DeviceMode by its number, so each state has the value of the RP_DEVICE_MODE_* mode it stands
    /// for; RP_TERMINAL_BUSY has no mode.
    /// </summary>
    public enum RPTerminalStatus
    {
        RP_TERMINAL_UNKNOWN = DeviceMode.RP_DEVICE_MODE_UNKNOWN,
        NONE = RP_TERMINAL_UNKNOWN,
        RP_TERMINAL_BOOT = DeviceMode.RP_DEVICE_MODE_BOOT,
        RP_TERMINAL_CALIB = DeviceMode.RP_DEVICE_MODE_CALIB,
        RP_TERMINAL_DATA = DeviceMode.RP_DEVICE_MODE_DATA,
        RP_TERMINAL_NORMAL = DeviceMode.RP_DEVICE_MODE_NORMAL,
        RP_TERMINAL_SERVICE = DeviceMode.RP_DEVICE_MODE_SERVICE,
        RP_TERMINAL_BUSY = 100
    }
}
