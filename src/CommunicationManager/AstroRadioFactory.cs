using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Creates the Astro radios wired over USB (RNDIS). The code names no Astro product ID, so
    /// PIDList holds a placeholder until the application's list is put there.
    /// </summary>
    public class AstroRadioFactory : RNDISDeviceFactory
    {
        /// <summary>
        /// Placeholder USB product ID of a wired Astro radio.
        /// </summary>
        public const string AstroUsbPID = "AB01";

        public AstroRadioFactory(IObserver observer, ISequenceManagerFactory sequenceManagerFactory,
            ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {
            PIDList = new string[] { AstroUsbPID };
        }

        protected override ITorlalioDevice CreateRadio(RNDISRadioProfile profile, ConnectionInfo connectionInfo)
        {
            return new AstroWireDevice(new AstroDeviceInfo
            {
                Family = ProductFamily.Astro,
                ConnectionInfo = connectionInfo
            }, profile, SequenceManagerFactory, CommunicationManager, CommunicationPipeFactory);
        }

        public override string PAC_Name
        {
            get { return "ASTRO_"; }
        }
    }
}
