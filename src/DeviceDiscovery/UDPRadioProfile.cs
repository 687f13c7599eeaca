namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// Profile of a device that announces itself by a UDP datagram carrying its password
    /// identifier; it is known by the address the announcement came from.
    /// </summary>
    public class UDPRadioProfile : RNDISRadioProfile
    {
        public string PasswordId { get; set; }

        /// <summary>
        /// Key material found for PasswordId in the pre-shared key list, or null.
        /// </summary>
        public string Password { get; set; }

        public UDPDeviceConnectionMode DeviceConnectionMode { get; set; }

        /// <summary>
        /// The detector that heard the announcement and reports the device's loss.
        /// </summary>
        public UDPDetectorBase HostDetector { get; set; }

        /// <summary>
        /// The serial number the device reported once it was read.
        /// </summary>
        public string UniqueIndendifier { get; set; }

        /// <summary>
        /// The serial number once it was read, as the device then takes it for its radio id;
        /// until then the PID and the address.
        /// </summary>
        public override string RadioIdString
        {
            get { return string.IsNullOrEmpty(UniqueIndendifier) ? PID + "_" + IPAddress : UniqueIndendifier; }
        }
    }
}
