/*
 * Registers, through its Initializer attribute, a sequence manager creator for PBB devices on
 * RNDIS or RNDIS Ethernet connections, for the listed storage kinds and every operation. Each call
 * wraps the given pipe in an HttpMessageExecutor and returns a new PBBSequenceManager built on it.
 */
using Pritatro.Common;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.CommonUtil;
using System.Net.Sockets;
using System.Xml.XPath;
using Pritatro.Common.Communication.SequenceManager;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS | ConnectionType.RNDIS_ETHERNET, ProductFamily.PBB, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    class PBBHttpSequenceManagerCreator : ISequenceManagerCreator
    {
        public ISequenceManager Create(ICommunicationPipe communicationPipe, CommonUtil.DeviceInfo deviceInfo,
            SessionParameter sessionParameter, RadioOperation operation)
        {
            // The device info, session parameter and operation are not used here. PBBDevice casts
            // its SequenceManager to PBBSequenceManager.
            return new PBBSequenceManager(new HttpMessageExecutor(communicationPipe));
        }
    }
}
