using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The Gemstone programming creator on a serial line (RS232): it builds the virtual-address
    /// SBEP sequence manager for a Gemstone radio of the GEMSTONE_BMP_GSM family. The session
    /// parameter and operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.RS232, ProductFamily.GEMSTONE_BMP_GSM, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraUARTGemstoneProgCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraBaseVirtualAddressSeqMgr(communicationPipe, deviceInfo);
        }
    }
}
