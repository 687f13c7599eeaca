namespace Pritatro.Common.Communication.DeviceDiscovery
{
    /// <summary>
    /// One plug-and-play event as a detector receives it: the action, the device interface name
    /// the system reported and, for messages built in software (a simulated attach, a DNS-SD
    /// reply), the radio profile that goes with it.
    /// </summary>
    public class OriginalPnPMsg
    {
        public DevPnPAction m_DeviceAction;

        public string sDeviceName;

        public IRadioProfile radioProfile;

        /// <summary>
        /// True unless the message was built from a device-change notification of the system.
        /// </summary>
        public bool isSimulated = true;
    }
}
