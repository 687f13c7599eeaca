using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class AstroUsbBtResetCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo, SessionParameter sessionParameter)
        {
            // Resets always go to this fixed port; deviceInfo.ConnectionInfo.Location is not read
            // here.
            const int otapPort = 8002;
            var radioIp = Utilities.GetIPAddress(deviceInfo);

            // Opens a TCP pipe to the radio's IP address on that port.
            return new TcpClientCommPipe(radioIp, otapPort, false);
        }
    }
}
