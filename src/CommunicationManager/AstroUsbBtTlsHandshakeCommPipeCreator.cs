/*
 * For RNDIS connections of Astro families, opens a TCP pipe to the radio's IP address on the port
 * held in the connection's Location text, after rejecting devices not flagged TLS PSK compatible.
 */
using System;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class AstroUsbBtTlsHandshakeCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            // The null-conditional makes a missing ConnectionInfo compare as not true, so it is
            // rejected with the same ArgumentException; unlike the OTAP creator, the OTAP
            // connection type is not checked.
            if (deviceInfo.ConnectionInfo?.IsTlsPskCompatible != true)
            {
                throw new ArgumentException("This method accepts only TLS PSK Compatible device.", "deviceInfo");
            }

            var radioIp = Utilities.GetIPAddress(deviceInfo);
            var radioTlsPort = int.Parse(deviceInfo.ConnectionInfo.Location);
            return new TcpClientCommPipe(radioIp, radioTlsPort, false);
        }
    }
}
