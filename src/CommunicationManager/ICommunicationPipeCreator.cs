/*
 * Contract for factories that open a communication pipe to a device and report the pipe type they
 * produce.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal interface ICommunicationPipeCreator
    {
        ICommunicationPipe Create(DeviceInfo deviceInfo);
        System.Type ExpectedType { get;}
    }
}
