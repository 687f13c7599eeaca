/*
 * Declares a builder that returns a sequence manager bound to an existing pipe, the device, the
 * session parameters and the operation.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Parameters;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public interface ISequenceManagerCreator
    {
        ISequenceManager Create(ICommunicationPipe communicationPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter, RadioOperation operation);
    }
}
