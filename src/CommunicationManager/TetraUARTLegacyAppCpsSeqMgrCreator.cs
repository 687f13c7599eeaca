using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The RP creator for a legacy radio in its application mode on a serial line (RS232): it
    /// builds an RP sequence manager. A serial radio of the plain TETRA family picks it. The
    /// session parameter and operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.RS232, ProductFamily.TETRA, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraUARTLegacyAppCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraRPSeqManager(communicationPipe, deviceInfo);
        }
    }
}
