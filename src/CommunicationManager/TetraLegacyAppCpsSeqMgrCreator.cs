using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The legacy creator for a radio in its application mode, which speaks RP: it builds an RP
    /// sequence manager. A USB or virtual COM radio of the plain TETRA family picks it; the
    /// programming-mode creator takes the radio families the legacy factories name. The session
    /// parameter and operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.USB | ConnectionType.VirtualCOM, ProductFamily.TETRA, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraLegacyAppCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraRPSeqManager(communicationPipe, deviceInfo);
        }
    }
}
