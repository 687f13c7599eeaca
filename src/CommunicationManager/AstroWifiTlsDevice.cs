/*
 * A Wi-Fi TLS variant of the Astro Wi-Fi device whose prefetch only resolves the IP address and
 * initializes device parameters, reporting state changes before and after that work.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class AstroWifiTlsDevice : AstroWiFiDevice
    {
        protected internal AstroWifiTlsDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
        }

        public override void Prefetch()
        {
            // If retrieving the address or initializing parameters throws, the state stays
            // Prefetching, since nothing here moves it back.
            ChangeRadioState(RadioState.Prefetching);
            RetrieveIPAddress(ref _radioProfile);
            InitDeviceParams();
            ChangeRadioState(RadioState.Prefetched);
        }
    }
}
