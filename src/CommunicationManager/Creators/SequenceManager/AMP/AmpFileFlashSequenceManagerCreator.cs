using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.AMP
{
    /// <summary>
    /// Builds the flashport upgrade manager of an AMP radio's baseband processor wired over USB,
    /// which is flashed as an Astro radio is, or the firmware job of its application processor.
    /// </summary>
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.Amp, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.UpdateDevice)]
    internal class AmpFileFlashSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            AmpDeviceInfo ampInfo = deviceInfo as AmpDeviceInfo;
            if (ampInfo != null && ampInfo.ProcessorType == global::ProcessorType.Ap)
            {
                return new AmpApSequenceManager(new AmpHttpMessageExecutor(iCommPipe, deviceInfo.ConnectionInfo.Location,
                    deviceInfo.ConnectionInfo.UniqueAddress), new AmpFileFlashPackageFilePathProvider());
            }
            IMessageExecutor messageExecutor = newRcmpMessageExecutor.newRMessageExecutor(iCommPipe);
            return new AstroFileFlashSequenceManager(messageExecutor, sessionParameter);
        }
    }
}
