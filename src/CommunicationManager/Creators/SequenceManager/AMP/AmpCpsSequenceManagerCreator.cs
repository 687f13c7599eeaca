using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager.Creators.SequenceManager.AMP
{
    /// <summary>
    /// Builds the managers of an AMP radio's baseband processor wired over USB: its identity (with
    /// the DSP password reset and the USB route to the application processor) for the prefetch and
    /// other reads of the radio's state, and its multiple codeplugs for the codeplug operations;
    /// and the HTTP jobs of its application processor, over the pipe to its HTTP port.
    /// </summary>
    [Initializer(ConnectionType.RNDIS | ConnectionType.USB, ProductFamily.Amp, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.UpdateDevice)]
    internal class AmpCpsSequenceManagerCreator : ISequenceManagerCreator
    {
        private const RadioOperation IdentityOperations = RadioOperation.Prefetch | RadioOperation.Readable | RadioOperation.StructureReadOperation;

        public ISequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            AmpDeviceInfo ampInfo = deviceInfo as AmpDeviceInfo;
            if (ampInfo != null && ampInfo.ProcessorType != global::ProcessorType.Bp)
            {
                return new AmpApSequenceManager(new AmpHttpMessageExecutor(iCommPipe, deviceInfo.ConnectionInfo.Location,
                    deviceInfo.ConnectionInfo.UniqueAddress), new AmpCpsPackageFilePathProvider());
            }
            IMessageExecutor messageExecutor = newRcmpMessageExecutor.newRMessageExecutor(iCommPipe);
            if (operation != RadioOperation.Unknown && (IdentityOperations & operation) == operation)
            {
                return new AmpBpSequenceManager(messageExecutor);
            }
            return new AstroMultiCodeplugSequenceManager(messageExecutor);
        }
    }
}
