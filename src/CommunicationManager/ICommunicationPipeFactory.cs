/*
 * Declares how communication pipes are made: a factory finds a creator for a device and operation,
 * and each creator builds a pipe from the device information alone.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    public interface ICommunicationPipeCreator
    {
        ICommunicationPipe Create(DeviceInfo deviceInfo);
    }
    
    public interface ICommunicationPipeFactory
    {
        ICommunicationPipe CreateCommunicationPipe(DeviceInfo deviceInfo, RadioOperation operation);

        ICommunicationPipeCreator FindCommunicationPipeCreator(DeviceInfo deviceInfo, RadioOperation operation);
    }
    
}
