using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The Frodo creator on a serial line (RS232): it builds the Frodo AT sequence manager.
    /// RS232ConnectionDeviceFactory marks a Frodo radio NGCH. The session parameter and operation
    /// are ignored.
    /// </summary>
    [Initializer(ConnectionType.RS232, ProductFamily.NGCH, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraUARTATFrodoSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraFrodoATSeqManager(communicationPipe, deviceInfo);
        }
    }
}
