using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The mass-storage creator: it builds the sequence manager of a radio in mass-storage mode,
    /// which MassStorageRadioFactory names MASS_STORAGE (USB). The session parameter and operation
    /// are ignored.
    /// </summary>
    [Initializer(ConnectionType.USB, ProductFamily.MASS_STORAGE, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraMassStorageCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraMassStorageSeqManager(communicationPipe, deviceInfo);
        }
    }
}
