/*
 * Turns discovered Wi-Fi radio profiles into devices and reconciles them with the communication
 * manager's cache by IP address and radio ID. CreateRadio first evicts a cached device that holds
 * the same IP under another ID, unless that ID is an AP product, which is skipped. A radio ID
 * already in the cache is refreshed or re-announced instead of built again. Otherwise a subclass
 * builds the device from a new IP connection info, and it is prefetched only in online mode.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using static Pritatro.Common.Communication.CommunicationManager.DeviceFactory.AmpRadioFactory.AmpApRadioFactory;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public abstract class WiFiDeviceFactory : DeviceFactoryBase
    {
        #region Member variables

        /// <summary>
        /// Stored for subclasses; CreateRadio notifies the communication manager cast to IObserver,
        /// not this field.
        /// </summary>
        protected IObserver _observer = null;

        #endregion

        #region Constructors

        protected WiFiDeviceFactory(IObserver observer, ICommunicationManager communicationManagerClass,
            ICommunicationPipeFactory communicationPipeFactory, ISequenceManagerFactory sequenceManagerFactory)
            : base(communicationManagerClass, communicationPipeFactory, sequenceManagerFactory)
        {
            _observer = observer;
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Results: false with null for non-LDT profiles and for radios already cached; true with
        /// null for skipped AP entries; true with the new device otherwise, and also true with null
        /// when the subclass builds nothing, because the flag starts true.
        /// </summary>
        protected override bool CreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        {
            var internalReturnValue = true;

            var profile = hwProfile as LDTRadioProfile;

            if (profile == null)
            {
                radio = null;
                return false;
            }

            // The cast requires the manager to be the concrete CommunicationManagerClass,
            // otherwise InvalidCastException; the result is used as the ID of a cached device
            // sharing the incoming IP, null or empty when none.
            var oldDevice = ((CommunicationManagerClass)CommunicationManager).FindDeviceWithSameIpAddressInCache(profile);

            if (!string.IsNullOrEmpty(oldDevice))
            {
                // The first four characters of the cached ID are matched against the AP product
                // IDs, e.g. an ID starting "ABCD" is skipped if ApPIDs holds "ABCD"; an ID shorter
                // than four characters makes Substring throw.
                var footerAddress = oldDevice.Substring(0, 4);

                // Skip AP for current U S-55232969-09422
                // and return null, true to the underlying device factory base
                // so it will continue to the next device.
                if (ApPIDs.Contains(footerAddress))
                {
                    radio = null;
                    return true;
                }

                TraceLogger.Instance.WriteVerbose(
                    $"Radio with same IPAddress but different Radio ID found in collection. Removing it. IPAddress:{profile.IPAddress}" +
                    $"; RadioID: {profile.RadioIdString}");
                // Evicting the stale entry frees the IP, so the incoming radio can be registered
                // under its own ID further down.
                CommunicationManager.RemoveDevice(oldDevice);
            }

            // Only profiles with a device instance ID are looked up by radio ID; a null instance
            // ID always goes on to build a new device.
            if (profile.DeviceInstanceID != null && ((CommunicationManagerClass)CommunicationManager).ContainWiFiDevice(profile.RadioIdString))
            {
                TraceLogger.Instance.WriteVerbose(
                    $"Incoming radio already found in the device cache collection. Incoming Radio IPAddress:{profile.IPAddress}" +
                    $"; Incoming Radio RadioID: {profile.RadioIdString}");

                var device = CommunicationManager.GetDevice(profile.RadioIdString);
                if (device != null)
                {
                    // Same address: the cached device is re-announced to the manager; changed
                    // address: the cached entry is updated in place and detection is rerun for
                    // that radio ID.
                    if (device.DeviceInfo.ConnectionInfo.UniqueAddress == profile.IPAddress)
                    {
                        ((IObserver)CommunicationManager).Notify(device);
                    }
                    else
                    {
                        device.DeviceInfo.ConnectionInfo.UniqueAddress = profile.IPAddress;
                        CommunicationManager.ReDetectDevice(profile.RadioIdString);
                    }
                }

                radio = null;
                // No new device is made here because the existing one was handled above.
                internalReturnValue = false;
            }
            else
            {
                var connectionInfo = new ConnectionInfo
                {
                    ConnectionType = ConnectionType.Ip,
                    UniqueAddress = profile.IPAddress,
                    DeviceInstance = profile.DeviceInstanceID,
                    Location = profile.PortName,
                    IsTlsPskCompatible = profile.TlsPsk,
                };

                radio = CreateRadio(profile, connectionInfo);
                if (radio != null)
                {
                    // Offline discovery adds the device without prefetching it.
                    if (CommunicationManager.DiscoveryWorkMode == WorkMode.Online)
                    {
                        radio.Prefetch();
                    }

                    // Set after Prefetch, so code run during prefetch sees whatever RadioID the
                    // subclass gave the device, not the profile's.
                    radio.DeviceInfo.RadioID = hwProfile.RadioIdString;
                    internalReturnValue = true;
                    TraceLogger.Instance.WriteVerbose(
                        $"Added radio to collection. IPAddress:{profile.IPAddress}; RadioID: {profile.RadioIdString}");
                }
            }

            return internalReturnValue;
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Subclasses build the concrete device; returning null still lets CreateRadio return true.
        /// </summary>
        protected abstract ITorlalioDevice CreateRadio(LDTRadioProfile profile, ConnectionInfo connectionInfo);

        #endregion

        public abstract string PAC_Name { get; }
    }
}
