using Pritatro.Common.Communication;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationManager;

namespace Common.Communication.Simulator
{
    /// <summary>
    /// Creates the device of each virtual radio the virtual device detector reports, with the info
    /// the detector lists it by.
    /// </summary>
    public class VirtualDeviceFactory : DeviceFactoryBase
    {
        public VirtualDeviceFactory(ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager,
            ICommunicationPipeFactory communicationPipeFactory)
            : base(communicationManager, communicationPipeFactory, sequenceManagerFactory)
        {
            PIDList = new string[] { VirtualDeviceDetector.VIRTUAL_DEVICE_PID };
        }

        protected override bool CreateRadio(out ITorlalioDevice radio, IRadioProfile hwProfile)
        {
            radio = new TorlalioDevice(VirtualDeviceDetector.CreateDeviceInfo(hwProfile), hwProfile as Pritatro.Common.Communication.DeviceDiscovery.RNDISRadioProfile,
                SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
            return true;
        }
    }
}
