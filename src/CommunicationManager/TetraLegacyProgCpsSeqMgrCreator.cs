/*
 * Supplies the sequence manager used for the legacy TETRA CPS programming path. Create ignores the
 * session parameter and the operation, and returns a new TetraPhysicalAddressSeqMgr over the given
 * pipe and device info.
 */
using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The attribute registers this creator for USB or virtual COM connections, the four listed
    /// product families, the four storage kinds, and all radio operations, combined as flag values.
    /// </summary>
    [Initializer(ConnectionType.USB | ConnectionType.VirtualCOM, ProductFamily.NGCH | ProductFamily.XTL5000 | ProductFamily.XTL2500PP25 | ProductFamily.ELITE_STAR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class TetraLegacyProgCpsSeqMgrCreator : ISequenceManagerCreator
    {
        /// <summary>
        /// Create CPS sequence manager
        /// </summary>
        /// <param name="communicationPipe"></param>
        /// <param name="deviceInfo"></param>
        /// <param name="sessionParameter"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public ISequenceManager Create(ICommunicationPipe communicationPipe,DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation)
        {
            // A new manager is built on every call; nothing is cached between sessions.
            return new TetraPhysicalAddressSeqMgr(communicationPipe, deviceInfo);
        }
    }
}
