using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// An Astro radio reached over Wi-Fi; it is handled as every Wi-Fi device is.
    /// </summary>
    public class AstroWiFiDevice : WiFiDevice
    {
        protected internal AstroWiFiDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
        }
    }
}
