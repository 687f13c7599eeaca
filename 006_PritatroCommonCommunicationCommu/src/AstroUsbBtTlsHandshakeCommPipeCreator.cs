using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class AstroUsbBtTlsHandshakeCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo, SessionParameter sessionParameter)
        {
            // A null ConnectionInfo also fails this check, so it throws instead of dereferencing
            // null.
            if (deviceInfo.ConnectionInfo?.IsTlsPskCompatible != true)
            {
                throw new ArgumentException("This method accepts only TLS PSK Compatible device.", "deviceInfo");
            }

            var radioIp = Utilities.GetIPAddress(deviceInfo);
            // Location holds the TLS port as text; non-numeric values throw when parsed.
            var radioTlsPort = int.Parse(deviceInfo.ConnectionInfo.Location);
            return new TcpClientCommPipe(radioIp, radioTlsPort, false);
        }
    }
}
