/*
 * Contract for factories that build a CPS sequence manager over an existing pipe for a device and
 * session, and report the manager type.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal interface ISequenceManagerCreator
    {
        ICpsSequenceManager Create(ICommunicationPipe iCommPipe, DeviceInfo deviceInfo, SessionParameter sessionParameter);
        System.Type ExpectedType { get;}
    }
}
