using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager.DeviceFactory.AmpRadioFactory
{
    /// <summary>
    /// Creates the baseband processor (BP) of an AMP radio wired over USB (RNDIS), which answers
    /// XCMP like an Astro radio. The code names no BP product ID, so PIDList holds a placeholder.
    /// </summary>
    public class AmpBpRadioFactory : RNDISDeviceFactory
    {
        /// <summary>
        /// Placeholder USB product ID of an AMP radio's baseband processor.
        /// </summary>
        public const string BpPID = "AB02";

        public AmpBpRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            PIDList = new string[] { BpPID };
        }

        protected override ITorlalioDevice CreateRadio(RNDISRadioProfile profile, ConnectionInfo connectionInfo)
        {
            return new AstroWireDevice(new AmpDeviceInfo
            {
                Family = ProductFamily.Amp,
                ProcessorType = global::ProcessorType.Bp,
                ConnectionInfo = connectionInfo
            }, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
        }

        public override string PAC_Name
        {
            get { return "AMP_BP_"; }
        }
    }
}
