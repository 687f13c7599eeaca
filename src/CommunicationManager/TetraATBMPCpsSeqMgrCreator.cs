using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The Gemstone BMP creator: it builds the AT sequence manager of BMP modems, which
    /// GemstoneBMPRadioFactory names MXU1000 or MXU4000 (virtual COM). The session parameter and
    /// operation are ignored.
    /// </summary>
    [Initializer(ConnectionType.VirtualCOM, ProductFamily.MXU1000 | ProductFamily.MXU4000, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraATBMPCpsSeqMgrCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            return new TetraBMPATSeqManager(communicationPipe, deviceInfo);
        }
    }
}
