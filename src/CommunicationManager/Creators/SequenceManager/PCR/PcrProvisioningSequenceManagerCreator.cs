namespace Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.PCR
{
    using CommonUtil;
    using Communication.CommunicationPipe;
    using Parameters;
    using Common.Communication.PCR;

    /// <summary>
    /// Staging a PCR unit by its address: the provisioning service (CMSS) on the HTTPS pipe that
    /// PcrProvisioningCommPipeCreator builds for the same operation. The sequence manager is given
    /// the device's connection, whose pre-shared keys it signs with when the service is secure.
    /// </summary>
    [Initializer(ConnectionType.Ip, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.StageOperation)]
    internal class PcrProvisioningSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new PcrProvisioningSequenceManager(new HttpPcrMessageExecutor(communicationPipe))
            {
                ExtendedDeviceInfo = new ExtendedDeviceInfo { ConnectionInfo = deviceInfo.ConnectionInfo }
            };
        }
    }
}
