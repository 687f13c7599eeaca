/*
 * Builds the pipe for the OTAP switch-over operation: the device's IP address is paired with the
 * switch-over port, and the pipe gets the MNIS configuration injected at construction.
 */
using System.Net;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Mnis.Interfaces;

namespace Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.PCR
{
    /// <summary>
    /// The OTAP MNIS creator's attribute masks out exactly this operation, so the two attributes
    /// never both list it.
    /// </summary>
    [Initializer(ConnectionType.OTAP, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.CommochipRadioOperationSwitchOver)]
    internal class SwitchOverMnisPipeCreator : ICommunicationPipeCreator
    {
        private readonly IInternalMnisConfiguration _mnisConfiguration;

        public SwitchOverMnisPipeCreator(IInternalMnisConfiguration mnisConfiguration)
        {
            _mnisConfiguration = mnisConfiguration;
        }

        /// <summary>
        /// Same radio address as the OTAP pipe but on the switch-over port. No auth info is applied
        /// here.
        /// </summary>
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // Each call builds a new pipe, but all of them share the one configuration instance.
            return new SwitchOverMnisPipe(
                new IPEndPoint(Utilities.GetIPAddress(deviceInfo), Constants.RadioOtapSwitchOverPort),
                _mnisConfiguration);
        }
    }
}
