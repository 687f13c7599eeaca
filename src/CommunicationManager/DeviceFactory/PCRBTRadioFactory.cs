/*
 * Builds Bluetooth PCR radio objects for the base LDT device factory. The constructor limits the
 * factory to one product ID string. The CreateRadio override tags the incoming profile as PCR and
 * wraps it in a BTDevice. That device gets Pronto-family device info plus the factory's sequence
 * manager, communication manager and pipe factory.
 */
#pragma warning disable
namespace Pritatro.Common.Communication.CommunicationManager.DeviceFactory
{
    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.CommunicationManager.Device;
    using Pritatro.Common.Communication.DeviceDiscovery;

    /// <summary>
    /// This is the factory to create PCR radio proxy object
    /// </summary>
    internal class PCRBTRadioFactory : LDTDeviceFactory
    { 
        /// <summary>
        /// The base constructor takes these arguments in a different order, with the sequence
        /// manager factory passed last.
        /// </summary>
        public PCRBTRadioFactory(Pritatro.Common.Communication.CommonUtil.IObserver observer, ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManage, ICommunicationPipeFactory communicationPipeFactory)
            : base(observer, communicationManage, communicationPipeFactory, sequenceManagerFactory)
        {
            // PIDList is set to a one-element array holding the Bluetooth product ID string.
            this.PIDList = new string[] { "BT_TorlalioTrbo" } ;
        }

        protected override ITorlalioDevice CreateRadio(LDTRadioProfile profile, ConnectionInfo connectionInfo)
        {
            // The caller's profile object is changed in place, so it reports PCR after this call
            // returns.
            profile.RadioType = RadioType.PCR;
            return new BTDevice(
                                new PCRDeviceInfo { Family = ProductFamily.Pronto, ConnectionInfo = connectionInfo },
                                profile,
                                this.SequenceManagerFactory,
                                this.CommunicationManager,
                                this.CommunicationPipeFactory);
        }

        /// <summary>
        /// Every instance returns the same fixed "PCR_" prefix.
        /// </summary>
        public override string PAC_Name
        {
            get { return "PCR_"; }
        }
    }
}
