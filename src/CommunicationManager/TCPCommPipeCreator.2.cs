/*
 * Builds the TCP client pipe for PMR radios over RNDIS or IP, for any storage mode and every
 * operation except StageOperation. Unlike the OTAP creator, it always uses the fixed radio TCP
 * port constant and never reads a port from the connection info.
 */
using System.Net;

using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    [Initializer(ConnectionType.RNDIS | ConnectionType.Ip, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.StageOperation)]
    internal class TCPCommPipeCreator: ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            IPAddress ipAdd = Utilities.GetIPAddress(deviceInfo);

            // false is passed as the pipe's noDelay flag.
            return newTcpClientCommPipe.newTCCommPipe(ipAdd, Constants.RadioTCPPort, false);
        }

        public System.Type ExpectedType
        {
            get { return typeof(TcpClientCommPipe); }
        }
    }
}
