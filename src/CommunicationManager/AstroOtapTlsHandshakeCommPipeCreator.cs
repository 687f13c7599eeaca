/*
 * Builds a TCP pipe for OTAP connections of Astro product families, accepting only devices flagged
 * TLS PSK compatible with a password OTAP connection type, and reading the port from the
 * connection's Location text.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.OTAP, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class AstroOtapTlsHandshakeCommPipeCreator: ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // Failing either condition rejects the device; a null ConnectionInfo is not guarded
            // here and would throw before the ArgumentException is reached.
            if (deviceInfo.ConnectionInfo.IsTlsPskCompatible == false || deviceInfo.ConnectionInfo.OtapConnectionType != OTAPConnectionType.Password)
            {
                throw new ArgumentException("This method accepts only TLS PSK Compatible device.", "deviceInfo");
            }

            var radioIp = Utilities.GetIPAddress(deviceInfo);
            // Location must hold the port as decimal text, for example "5000" gives port 5000;
            // non-numeric text makes int.Parse throw FormatException.
            var radioTlsPort = int.Parse(deviceInfo.ConnectionInfo.Location);
            return new TcpClientCommPipe(radioIp, radioTlsPort, false);
        }
    }
}
