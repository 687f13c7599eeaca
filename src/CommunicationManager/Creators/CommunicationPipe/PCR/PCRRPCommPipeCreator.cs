using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.PCRRemoteProgramming;

namespace Pritatro.Common.Communication.CommunicationManager.Creators.CommunicationPipe.PCR
{
    /// <summary>
    /// The pipe to a remote repeater (PCRRemoteDevice, reached over IP through its link-establishment
    /// peer, whose ID is the connection's Location): a P2P pipe on a TCP listener of a free local
    /// port, which asks the peer to connect back and runs TLS as the server. The remote-programming
    /// sequence managers lay their NL pipes over it.
    /// </summary>
    [Initializer(ConnectionType.Ip, ProductFamily.PMR, RadioStorage.NvmOnly | RadioStorage.NvmAndFile | RadioStorage.File | RadioStorage.Single_Instance, RadioOperation.RADIO_OPERATION_ALL & ~RadioOperation.StageOperation)]
    internal class PCRRPCommPipeCreator : ICommunicationPipeCreator
    {
        public ICommunicationPipe Create(DeviceInfo deviceInfo)
        {
            ConnectionInfo connection = deviceInfo.ConnectionInfo;
            var listener = new TcpListenerCommPipe(IPAddress.Any, FreeLocalPort());
            return new P2PCommPipe(listener, connection.AuthInfoList, IPAddress.Parse(connection.UniqueAddress),
                int.Parse(connection.Location, CultureInfo.InvariantCulture), PCRRPConstants.RPReceiveTimeout, false, deviceInfo);
        }

        /// <summary>
        /// A local TCP port no listener holds now; the peer is told it in the proxy request.
        /// </summary>
        private static int FreeLocalPort()
        {
            var probe = new TcpListener(IPAddress.Any, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
