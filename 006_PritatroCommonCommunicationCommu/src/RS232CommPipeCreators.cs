using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Logging;
using Pritatro.Common.Communication.TetraUtility;

namespace Pritatro.Common.Communication.CommunicationManager
{
    class RS232CommPipeCreators : ICommunicationPipeCreator
    {
        public CommunicationPipe.ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            var tetraDeviceInfo = deviceInfo as TetraDeviceInfo;
            // The cast yields null for non-Tetra device info, which then throws on member access.
            // The line is fixed at 9600 baud.
            return new TetraCommPipe(tetraDeviceInfo.ConnectionInfo.Location, TetraCommConstants.BAUDRATE_9600, tetraDeviceInfo.Location, /*rawOption=*/false,
                tetraDeviceInfo.UsbHubInstance, tetraDeviceInfo.UsbHubPortNumber);
        }
    }
}
