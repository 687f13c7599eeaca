/*
 * Builds a device object for a radio that is pushed to without normal discovery and registers it
 * with the communication manager. The product family picks the branch first and the connection
 * type then picks the class: ASTRO_T7_SERIES maps RNDIS, OTAP and WIFI to their own device
 * classes, and PMR-family radios get a TorlalioDevice unless they connect over USB or CEREBRUSUSB.
 * Any other family throws. A radio that is built is marked BUSY and handed to AddBlindPushDevice
 * before it is returned.
 */
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager;

using CommonCommunicationError;

internal static class BlindPushDeviceFactory
{
    public static ITorlalioDevice? CreateRadio(DeviceInfo deviceInfo, CommunicationManagerClass communicationManager, ISequenceManagerFactory sequenceManagerFactory, ICommunicationPipeFactory communicationPipeFactory)
    {
        ITorlalioDevice? radio = null;
        // An ASTRO_T7_SERIES radio with any connection type other than RNDIS, OTAP or WIFI leaves
        // radio null, so the method returns null and registers nothing.
        if (deviceInfo.Family == ProductFamily.ASTRO_T7_SERIES)
        {
            if (deviceInfo.ConnectionInfo.ConnectionType == ConnectionType.RNDIS)
            {
                radio = new TorlalioDevice(deviceInfo, null, sequenceManagerFactory, communicationManager, communicationPipeFactory);
            }
            else if (deviceInfo.ConnectionInfo.ConnectionType == ConnectionType.OTAP)
            {
                radio = new AstroOtapDevice(deviceInfo, sequenceManagerFactory, communicationManager, communicationPipeFactory);
            }
            else if (deviceInfo.ConnectionInfo.ConnectionType == ConnectionType.WIFI)
            {
                radio = new AstroWiFiDevice(deviceInfo, null, sequenceManagerFactory, communicationManager, communicationPipeFactory);
            }
        }
        else if ((deviceInfo.Family & ProductFamily.PMR) == deviceInfo.Family)
        {
            if ((deviceInfo.ConnectionInfo.ConnectionType != ConnectionType.USB) && (deviceInfo.ConnectionInfo.ConnectionType != ConnectionType.CEREBRUSUSB))
            {
                radio = new TorlalioDevice(deviceInfo, null, sequenceManagerFactory, communicationManager, communicationPipeFactory);
            }
        }
        else
        {
            throw new CommonCommunicationException(CommonCommunicationErrorCode.DEVICE_FACTORY_RADIO_INFO_INVALIDED);
        }
        // BUSY is set before registration, so the manager never holds this device in another
        // state.
        if (radio != null)
        {
            radio.radioState = RadioState.BUSY;
            communicationManager.AddBlindPushDevice(radio);
        }
        return radio;
    }
}
