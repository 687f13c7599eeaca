namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The device inventory an AMP radio reports over HTTP; DeviceInfoHelper maps it onto the
    /// device info.
    /// </summary>
    public class AmpDeviceInventory
    {
        public string Model { get; set; }

        public string Fanapa { get; set; }

        /// <summary>
        /// Firmware version of the application processor.
        /// </summary>
        public string ApFwVersion { get; set; }

        /// <summary>
        /// Firmware version of the baseband processor.
        /// </summary>
        public string BpFwVersion { get; set; }

        public string CodeplugVersion { get; set; }

        public ProductFamily ProductFamily { get; set; }

        /// <summary>
        /// Logical serial number, as text.
        /// </summary>
        public string Lsn { get; set; }

        /// <summary>
        /// Physical serial number.
        /// </summary>
        public string Psn { get; set; }

        public string BpEsn { get; set; }

        public string Imei { get; set; }

        public string Imei2 { get; set; }

        public string BtMacAddress { get; set; }

        public string WifiMacAddress { get; set; }

        public int ActiveCodeplugNumber { get; set; }

        public string RadioOobState { get; set; }

        public string LastSetJobUuid { get; set; }
    }
}
