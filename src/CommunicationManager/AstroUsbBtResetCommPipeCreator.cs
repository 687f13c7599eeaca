/*
 * For RNDIS connections of Astro families, opens a TCP pipe to the radio's IP address on the fixed
 * Astro OTAP port, with no TLS check and no port read from the connection info.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS, ProductFamily.ASTRO | ProductFamily.ASTRO_T7_SERIES, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
    internal class AstroUsbBtResetCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            const int otapPort = Constants.AstroRadioOtapPort;
            var radioIp = Utilities.GetIPAddress(deviceInfo);

            return new TcpClientCommPipe(radioIp, otapPort, false);
        }
    }
}
