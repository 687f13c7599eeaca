/*
 * Extends the Wi-Fi device so that its setup also runs a security capability check when it uses
 * the PCR OTAP CPS sequence manager.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.SequenceManager;


namespace Pritatro.Common.Communication.CommunicationManager;

internal class PCRWiFiDevice : WiFiDevice
{
    public PCRWiFiDevice(DeviceInfo deviceInfo, LDTRadioProfile? profile, ISequenceManagerFactory sequenceManagerFactory,
                        ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
        : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
    {
    }
    
    public override void InitDeviceParams()
    {
        base.InitDeviceParams();

        // Other sequence managers skip the check and keep only the base initialization.
        if (this.SequenceManager is PcrOtapCpsSequenceManager)
        {
            (this.SequenceManager as PcrOtapCpsSequenceManager)?.CheckSecurityCapability(this.DeviceInfo);
        }
    }       
}
