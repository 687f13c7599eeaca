using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Creates the PBB units the LTE detector hears announcing their password identifier over the
    /// network; each is a detected PBB device that prepares itself when prefetched.
    /// </summary>
    public class PBBWiFiRadioFactory : LDTDeviceFactory
    {
        public PBBWiFiRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, communicationManager, communicationPipeFactory, sequenceManagerFactory)
        {
            PIDList = new string[] { LDTDetectorBase.LTE_REPEATER_PID };
        }

        protected override ITorlalioDevice CreateRadio(LDTRadioProfile profile, ConnectionInfo connectionInfo)
        {
            var device = new PBBWiFiDevice(new PBBDeviceInfo
            {
                Family = ProductFamily.PBB,
                ConnectionInfo = connectionInfo
            }, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
            device.radioState = RadioState.Detected;
            return device;
        }

        public override string PAC_Name
        {
            get { return "PBB_"; }
        }
    }
}
