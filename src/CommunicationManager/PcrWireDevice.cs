using Pritatro.Common.Communication.DeviceDiscovery;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// Represents a PCR Wire device. Wacky mainly due to the fact that we have serial based CPS interface and USB/RNDIS IPCP/CPS interface that must coexist with no differentiation.
    /// </summary>
    internal class PcrWireDevice : TorlalioDevice
    {
        /// <summary>
        /// Constructor for PcrWireDevice
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="profile"></param>
        /// <param name="sequenceManagerFactory"></param>
        /// <param name="communicationManager"></param>
        /// <param name="communicationPipeFactory"></param>
        public PcrWireDevice(DeviceInfo deviceInfo, RNDISRadioProfile profile, ISequenceManagerFactory sequenceManagerFactory, ICommunicationManager communicationManager, ICommunicationPipeFactory communicationPipeFactory)
            : base(deviceInfo, profile, sequenceManagerFactory, communicationManager, communicationPipeFactory)
        {

        }

        /// <summary>
        /// OVerride to change radio state.
        /// </summary>
        public override void CloseSession(bool pendingDeploy)
        {
            ValidateSession();

            // With no active session there is nothing to close and the radio state is left
            // unchanged.
            if (ActiveSession == null)
            {
                return;
            }

            // The operation is read before the base close, so the check below uses the session
            // that was open when the call started.
            var activeOperation = ActiveSession.OperationType;
            base.CloseSession(pendingDeploy);
            // Deploy is a flag, so the masked test also matches combined operations. The radio is
            // set to CloneComplete only when no deploy is still pending.
            if (!pendingDeploy && (activeOperation & RadioOperation.Deploy) == RadioOperation.Deploy)
            {
                ChangeRadioState(RadioState.CloneComplete);
            }
        }

        /// <summary>
        /// When IPCP is over serial the device will already have been detected by the wire detection. So when we attempt to create the 
        /// TorlalioDevice via the DeviceFactory we can stop the creation and remove the device. 
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="family"></param>
        /// <param name="prohibitDetection"></param>
        /// <returns></returns>
        protected override DevicePreparationStatus HandleDeviceBasedOnProductFamily(string deviceId,
            Pritatro.Common.Communication.CommonUtil.ProductFamily family,
             bool prohibitDetection)
        {
            // we need to remove the device from the communication manager. Then return to device factory.
            if (family == ProductFamily.PCR500 && prohibitDetection)
            {
                // A PCR500 found while detection is prohibited is dropped from the communication
                // manager. Returning Removed tells the device factory to stop creating it. Every
                // other case returns Ready and creation continues.
                CommunicationManager.RemoveDevice(deviceId);
                return DevicePreparationStatus.Removed;
            }

            return DevicePreparationStatus.Ready;
        }
    }
}
