using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The Frodo creator: it builds the AT sequence manager of Frodo radios. FrodoRadioFactory
    /// names them DM1000 or DM4000 (virtual COM), GemstoneDataBoxFactory FRODO (USB). The session
    /// parameter and operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.USB | ConnectionType.VirtualCOM, ProductFamily.FRODO | ProductFamily.DM1000 | ProductFamily.DM4000, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraATFrodoSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraFrodoATSeqManager(communicationPipe, deviceInfo);
        }
    }
}
