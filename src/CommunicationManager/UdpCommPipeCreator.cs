/*
 * Creates the UDP pipe for Wi-Fi and RNDIS Ethernet PMR radios. It reads the IP address and FxP
 * port from the device info and pairs them with the fixed radio FxP port constant.
 */
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager;

[Initializer(ConnectionType.WIFI | ConnectionType.RNDIS_ETHERNET, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL)]
internal class UdpCommPipeCreator : ICommunicationPipeCreator
{
    public ICommunicationPipe Create(DeviceInfo deviceInfo)
    {
        var ipAddress = Utilities.GetIPAddress(deviceInfo);
        var fxPPort = Utilities.GetFxPPort(deviceInfo);
        return new UdpCommPipe(fxPPort, Constants.RadioFxpPort, ipAddress);
    }
}
