using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The legacy creator for a radio in programming mode on a serial line (RS232): it builds a
    /// physical-address SBEP sequence manager. RS232ConnectionDeviceFactory marks such a radio PCR
    /// when it is neither a Frodo nor a Gemstone portable. The session parameter and operation are
    /// ignored.
    /// </summary>
    [Initializer(ConnectionType.RS232, ProductFamily.PCR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraUARTLegacyProgCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraPhysicalAddressSeqMgr(communicationPipe, deviceInfo);
        }
    }
}
