/*
 * Builds the wired PCR radios from profiles that the USB network (RNDIS) detector reports with
 * product ID 1022. CreateRadio marks the profile as a PCR radio and wraps it in a PcrWireDevice.
 * That device's info is NVM-only and takes its serial and model numbers from the profile.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Builds the wired PCR radios the USB network (RNDIS) detector reports.
    /// </summary>
    public class PCRRadioFactory : RNDISDeviceFactory
    {
        /// <summary>
        /// The product ID PCR radios report on USB.
        /// </summary>
        public const string PCR_RNDIS_PID = "1022";

        public PCRRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            // The single product ID this factory is registered for.
            PIDList = new[] { PCR_RNDIS_PID };
        }

        protected override ITorlalioDevice CreateRadio(RNDISRadioProfile profile, ConnectionInfo connectionInfo)
        {
            // The profile is changed in place, and the device built below is given that same
            // profile object.
            profile.RadioType = RadioType.PCR;
            return new PcrWireDevice(new PCRDeviceInfo
            {
                Family = ProductFamily.PCR,
                RadioStorage = RadioStorage.NvmOnly,
                SerialNumber = profile.RadioSerialNumber,
                ModelNumber = profile.RadioModelNumber,
                ConnectionInfo = connectionInfo
            }, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
        }

        public override string PAC_Name
        {
            get { return "PCR_"; }
        }
    }
}
