/*
 * Sets the factory's PID list to the single Wi-Fi PCR PID, and builds each radio as a
 * PCRWiFiDevice that shares the factory's sequence-manager, communication-manager and pipe
 * factories.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the PCR radios DNS-SD discovery reports on Wi-Fi.
    /// </summary>
    public class PCRWiFiRadioFactory : LDTDeviceFactory
    {
        public PCRWiFiRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, communicationManager, communicationPipeFactory, sequenceManagerFactory)
        {
            // Runs after the base constructor, so this one-entry list is the one the factory
            // holds.
            PIDList = new[] { DNSSDDetector.PCR_WIFI_PID };
        }

        protected override ITorlalioDevice CreateRadio(LDTRadioProfile profile, ConnectionInfo connectionInfo)
        {
            // The same profile object goes to the device, so the device sees it already typed PCR.
            profile.RadioType = RadioType.PCR;
            return new PCRWiFiDevice(new PCRDeviceInfo
            {
                Family = ProductFamily.PCR,
                RadioStorage = RadioStorage.NvmOnly,
                ConnectionInfo = connectionInfo
            }, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
        }

        public override string PAC_Name
        {
            // A fixed value, the same for every radio this factory builds.
            get { return "PCR_"; }
        }
    }
}
