using System.Collections.Generic;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager.DeviceFactory.AmpRadioFactory
{
    /// <summary>
    /// Creates the application processor (AP) of an AMP radio, which appears on USB (RNDIS) once
    /// its baseband processor has routed USB to it. A device key starts with its product ID, so
    /// ApPIDs also tells the Wi-Fi factories which cached devices are APs. The code names no AP
    /// product ID, so the list holds a placeholder.
    /// </summary>
    public class AmpApRadioFactory : RNDISDeviceFactory
    {
        /// <summary>
        /// Placeholder USB product IDs of an AMP radio's application processor.
        /// </summary>
        public static readonly IList<string> ApPIDs = new[] { "AB03" };

        public AmpApRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            PIDList = new List<string>(ApPIDs).ToArray();
        }

        protected override ITorlalioDevice CreateRadio(RNDISRadioProfile profile, ConnectionInfo connectionInfo)
        {
            return new AstroWireDevice(new AmpDeviceInfo
            {
                Family = ProductFamily.Amp,
                ProcessorType = global::ProcessorType.Ap,
                ConnectionInfo = connectionInfo
            }, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
        }

        public override string PAC_Name
        {
            get { return "AMP_AP_"; }
        }
    }
}
