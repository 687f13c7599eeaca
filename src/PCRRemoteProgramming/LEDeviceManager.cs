using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.PCRRemoteProgramming
{
    /// <summary>
    /// The link-establishment (LE) peers the PC knows, by peer ID, and the proxy connect request
    /// that asks one of them to open a connection back to the PC.
    /// </summary>
    /// <remarks>
    /// Request (UDP, to the peer): 0x41, peer ID (4 bytes, big-endian), IPv4 address to connect
    /// to (0.0.0.0 = the sender of the request), port (2 bytes, big-endian), proxy type.
    /// Reply: 0x42, peer ID (4 bytes), the <see cref="PCRRPConstants.ProxyResponse"/> value.
    /// </remarks>
    public sealed class LEDeviceManager
    {
        private const byte ProxyConnectRequest = 0x41;
        private const byte ProxyConnectReply = 0x42;
        private const int ProxyReplyTimeout = 5000;

        private readonly Dictionary<uint, IPEndPoint> peers = new Dictionary<uint, IPEndPoint>();

        public static LEDeviceManager Instance { get; } = new LEDeviceManager();

        private LEDeviceManager()
        {
        }

        /// <summary>
        /// Records where the LE peer with this ID answers.
        /// </summary>
        public void RegisterPeer(uint peerId, IPEndPoint endPoint)
        {
            lock (this.peers)
            {
                this.peers[peerId] = endPoint;
            }
        }

        /// <summary>
        /// Asks the peer to connect to ipAddress:port and returns its answer as a
        /// <see cref="PCRRPConstants.ProxyResponse"/> value; an unknown or silent peer gives RSP_Failed.
        /// </summary>
        public int SendProxyConnectRequest(uint targetPeerId, string ipAddress, uint port, byte proxyType)
        {
            IPEndPoint peer;
            lock (this.peers)
            {
                if (!this.peers.TryGetValue(targetPeerId, out peer))
                {
                    return (int)PCRRPConstants.ProxyResponse.RSP_Failed;
                }
            }

            byte[] request = new byte[12];
            request[0] = ProxyConnectRequest;
            WritePeerId(request, targetPeerId);
            Buffer.BlockCopy(IPAddress.Parse(ipAddress).GetAddressBytes(), 0, request, 5, 4);
            request[9] = (byte)(port >> 8);
            request[10] = (byte)port;
            request[11] = proxyType;

            using (UdpClient udp = new UdpClient(peer.AddressFamily))
            {
                udp.Client.ReceiveTimeout = ProxyReplyTimeout;
                try
                {
                    udp.Connect(peer);
                    udp.Send(request, request.Length);
                    while (true)
                    {
                        IPEndPoint from = null;
                        byte[] reply = udp.Receive(ref from);
                        if (reply.Length >= 6 && reply[0] == ProxyConnectReply && ReadPeerId(reply) == targetPeerId)
                        {
                            return reply[5];
                        }
                    }
                }
                catch (SocketException)
                {
                    return (int)PCRRPConstants.ProxyResponse.RSP_Failed;
                }
            }
        }

        /// <summary>
        /// The device info of a repeater reached for remote programming through its LE peer: the
        /// peer's address and ID (as Location), its image storage and the pre-shared key the
        /// detected devices' passwords hold for it, if any: the P2P pipe's TLS takes it (by its ID)
        /// and the remote login its material.
        /// </summary>
        public static DeviceInfo ConstructRPDeviceInfo(PCRRemoteDeviceProfile profile)
        {
            AuthenticationInfo authInfo = new AuthenticationInfo
            {
                AuthType = AuthenticationType.PreSharedKey,
                PreSharedKey_ID = profile.PasswordId,
                PreSharedKey_Material = profile.Password,
                PreSharedKeys = string.IsNullOrEmpty(profile.PasswordId) ? null : new Dictionary<string, string> { { profile.PasswordId, profile.Password } }
            };
            return new PCRDeviceInfo
            {
                Family = ProductFamily.PCR,
                Master = profile.Master,
                SerialNumber = profile.RadioSerialNumber,
                RadioStorage = profile.Storage,
                ConnectionInfo = new ConnectionInfo
                {
                    ConnectionType = ConnectionType.Ip,
                    UniqueAddress = profile.IPAddress,
                    Location = profile.PeerId.ToString(CultureInfo.InvariantCulture),
                    AuthInfo = authInfo,
                    AuthInfoList = new List<AuthenticationInfo> { authInfo }
                }
            };
        }

        private static void WritePeerId(byte[] buffer, uint peerId)
        {
            buffer[1] = (byte)(peerId >> 24);
            buffer[2] = (byte)(peerId >> 16);
            buffer[3] = (byte)(peerId >> 8);
            buffer[4] = (byte)peerId;
        }

        private static uint ReadPeerId(byte[] buffer)
        {
            return ((uint)buffer[1] << 24) | ((uint)buffer[2] << 16) | ((uint)buffer[3] << 8) | buffer[4];
        }
    }
}
