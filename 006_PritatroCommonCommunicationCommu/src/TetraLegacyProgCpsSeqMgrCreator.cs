using Pritatro.Common.CustomException;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.CommunicationManager
{
    /// <summary>
    /// The legacy CPS creator always builds a physical-address sequence manager; the session
    /// parameter and operation are ignored.
    /// </summary>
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
            ISequenceManager sequenceManager = new TetraPhysicalAddressSeqMgr(communicationPipe, deviceInfo);
            return sequenceManager;
        }
    }
}
