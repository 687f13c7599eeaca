using System;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// How a radio is reached. A flag set, matched with HasFlag against the creators' [Initializer]
    /// attributes; NONE (0) matches any declaration.
    /// </summary>
    [Flags]
    public enum ConnectionType
    {
        NONE = 0,
        USB = 1 << 0,
        RS232 = 1 << 1,
        VirtualCOM = 1 << 2,
        RNDIS = 1 << 3,
        Rndis = RNDIS,
        RNDIS_ETHERNET = 1 << 4,
        Ip = 1 << 5,
        OTAP = 1 << 6,
        WIFI = 1 << 7,
        WiFi = WIFI,
        CEREBRUSUSB = 1 << 8,
        ZeroConfigUSBRestricted = 1 << 9,
        ZeroConfigWiFi = 1 << 10,
        Host = 1 << 11,
        ASTRO_DIGITAL_EXTERNAL_FLASH = 1 << 12
    }
}
