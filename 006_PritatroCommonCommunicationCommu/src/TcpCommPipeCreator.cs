using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    class TcpCommPipeCreator : ICommunicationPipeCreator
    {
        public CommunicationPipe.ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // Connects to the device's IP address on the fixed radio TCP port.
            return new CommunicationPipe.TcpClientCommPipe(Utilities.GetIPAddress(deviceInfo), Constants.RadioTCPPort, false);
        }
    }
}
