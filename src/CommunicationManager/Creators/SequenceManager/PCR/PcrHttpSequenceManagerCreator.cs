/*
 * Creates the sequence manager for PCR zero-config USB and Wi-Fi connections. It wraps the
 * supplied pipe in an HttpPcrMessageExecutor and hands that executor to PcrHttpSequenceManager.
 * The device info, session parameter and operation arguments are not used.
 */
namespace Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.PCR
{
    using Communication.SequenceManager;

    using CommonCommunicationError;
    using CommonUtil;
    using Communication.CommunicationPipe;

    using Parameters;

    using CommunicationPipe;

    using Common.Communication.PCR;

    [Initializer(ConnectionType.ZeroConfigUSBRestricted | ConnectionType.ZeroConfigWiFi, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class PcrHttpSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            var pcrHttpPipeMessageExecutor = new HttpPcrMessageExecutor(communicationPipe);
            return new PcrHttpSequenceManager(pcrHttpPipeMessageExecutor);
        }
    }
}
