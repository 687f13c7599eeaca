using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The Gemstone programming creator: it builds the virtual-address SBEP sequence manager of
    /// Gemstone radios. GemstoneDataBoxFactory names the Gemstone part of a data box
    /// GEMSTONE_BMP_GSM (USB). The session parameter and operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.USB | ConnectionType.VirtualCOM, ProductFamily.GEMSTONE_BMP_GSM, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraGemstoneProgCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraBaseVirtualAddressSeqMgr(communicationPipe, deviceInfo);
        }
    }
}
