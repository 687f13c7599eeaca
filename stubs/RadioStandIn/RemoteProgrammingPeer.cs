// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;

namespace RadioStandIn
{
    /// <summary>
    /// A remote repeater reached for remote programming through its link-establishment (LE) peer.
    /// The peer listens on UDP (setting `rpPeerPort`, 0 = any free port; the bound port is written
    /// back) for a proxy connect request (0x41, peer ID, IPv4 address, port, type), answers 0x42,
    /// peer ID, 1 (start TLS with a pre-shared key), then connects to the PC's listener and runs
    /// TLS-PSK as the client (`rpPskId`, `rpPsk`). On the link, each message is framed by a two-byte
    /// big-endian length: RCMP messages the radio answers, among them the remote login (0x0470,
    /// 0x0471; user `rpUser`, password `rpPassword`, by default the PSK). After a login the link
    /// carries XNL to the radio. When the radio is told to enter RP mode (program mode 7), it
    /// connects again once the PC has closed the link, unasked, and after the login there the link
    /// carries RNL (see <see cref="RemoteProgrammingSubTunnel"/>).
    /// </summary>
    public partial class RemoteProgrammingPeer : IDisposable
    {
        private const byte ProxyConnectRequest = 0x41;
        private const byte ProxyConnectReply = 0x42;
        private const byte StartTlsWithPsk = 1;
        private const ushort AuthenticationRequest = 0x0470;
        private const ushort AuthenticationMessage = 0x0471;
        private const ushort ProgramMode = 0x0106;
        private const byte RpMode = 0x07;
        private const byte Success = 0x00, Failure = 0x01;

        private readonly StandInSettings settings;
        private readonly XcmpRadio radio;
        private readonly XnlRadioPeer xnl;
        private readonly List<IDisposable> links = new List<IDisposable>();
        private UdpClient udp;
        private Thread thread;
        private volatile bool rpModeRequested;

        public RemoteProgrammingPeer(StandInSettings settings, XcmpRadio radio)
        {
            this.settings = settings;
            this.radio = radio;
            PeerId = (uint)settings.GetInt("rpPeerId", 0x1001);
            radio.RemoteDevice = (ushort)settings.GetInt("rpRemoteDevice", 2);
            xnl = new XnlRadioPeer(settings) { DataMessageHandler = AnswerOverXnl };
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(settings.Address), settings.GetInt("rpPeerPort", 0)));
            Port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            settings.Set("rpPeerPort", Port);
            thread = new Thread(Listen) { IsBackground = true, Name = "RP link-establishment peer" };
            thread.Start();
        }

        public uint PeerId { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// Whether the radio has been switched to RP mode and reached again over its RP link.
        /// </summary>
        public bool InRpMode { get; private set; }

        public void Dispose()
        {
            if (udp == null)
            {
                return;
            }

            udp.Close();
            lock (links)
            {
                foreach (IDisposable link in links)
                {
                    link.Dispose();
                }
                links.Clear();
            }
            thread.Join(2000);
            udp = null;
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] request = udp.Receive(ref from);
                    if (request.Length < 12 || request[0] != ProxyConnectRequest || ReadLong(request, 1) != PeerId)
                    {
                        continue;
                    }

                    byte[] reply = new byte[6];
                    reply[0] = ProxyConnectReply;
                    Buffer.BlockCopy(request, 1, reply, 1, 4);
                    reply[5] = StartTlsWithPsk;
                    udp.Send(reply, reply.Length, from);

                    var address = new IPAddress(new[] { request[5], request[6], request[7], request[8] });
                    var target = new IPEndPoint(address.Equals(IPAddress.Any) ? from.Address : address, (request[9] << 8) | request[10]);
                    new Thread(() => Link(target, false)) { IsBackground = true, Name = "RP link" }.Start();
                }
            }
            catch (SocketException)
            {
                // The peer was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Connects to the PC's listener, runs TLS and serves the link; after the radio has been
        /// told to enter RP mode, connects again in RP mode.
        /// </summary>
        private void Link(IPEndPoint target, bool rpMode)
        {
            var client = new TcpClient();
            TlsClientProtocol tls = null;
            try
            {
                Connect(client, target, rpMode);
                client.NoDelay = true;
                lock (links)
                {
                    links.Add(client);
                }
                tls = new TlsClientProtocol(client.GetStream(), new SecureRandom());
                byte[] identity = Encoding.ASCII.GetBytes(settings.Get("rpPskId", "STANDIN-RP"));
                byte[] key = Encoding.ASCII.GetBytes(settings.Get("rpPsk", Placeholder));
                tls.Connect(new PskClient(new BasicTlsPskIdentity(identity, key)));
                InRpMode = rpMode;
                Serve(tls.Stream, rpMode);
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                lock (links)
                {
                    links.Remove(client);
                }
                client.Close();
            }

            if (rpModeRequested && !rpMode)
            {
                rpModeRequested = false;
                // The radio restarts its link in RP mode; by then the PC listens again.
                Thread.Sleep(1000);
                Link(target, true);
            }
        }

        /// <summary>
        /// Connects at once, or, coming back in RP mode, within some seconds: the PC opens its
        /// listener again after it has closed the link.
        /// </summary>
        private static void Connect(TcpClient client, IPEndPoint target, bool rpMode)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    client.Connect(target);
                    return;
                }
                catch (SocketException)
                {
                    if (!rpMode || attempt == 40)
                    {
                        throw;
                    }
                    Thread.Sleep(250);
                }
            }
        }

        private const string Placeholder = "504C414345484F4C444552";

        private void Serve(Stream stream, bool rpMode)
        {
            while (true)
            {
                byte[] message = ReadFrame(stream);
                if (message == null || message.Length < 2)
                {
                    return;
                }

                ushort opcode = (ushort)((message[0] << 8) | message[1]);
                if (opcode == AuthenticationRequest)
                {
                    WriteFrame(stream, new byte[] { 0x84, 0x70, Success });
                }
                else if (opcode == AuthenticationMessage)
                {
                    bool pass = LoginMatches(message);
                    WriteFrame(stream, new byte[] { 0x84, 0x71, pass ? Success : Failure });
                    if (pass)
                    {
                        if (rpMode)
                        {
                            new RemoteProgrammingSubTunnel(stream, radio).Serve();
                        }
                        else
                        {
                            xnl.Serve(stream);
                        }
                        return;
                    }
                }
                else
                {
                    WriteFrame(stream, radio.Answer(message));
                }
            }
        }

        /// <summary>
        /// The login: mode byte, user name and password, each after its length byte.
        /// </summary>
        private bool LoginMatches(byte[] message)
        {
            if (message.Length < 4)
            {
                return false;
            }
            int userLength = message[3];
            if (message.Length < 5 + userLength)
            {
                return false;
            }
            string user = Encoding.ASCII.GetString(message, 4, userLength);
            int passwordLength = message[4 + userLength];
            if (message.Length < 5 + userLength + passwordLength)
            {
                return false;
            }
            string password = Encoding.ASCII.GetString(message, 5 + userLength, passwordLength);
            return user == settings.Get("rpUser", "rpuser")
                && password == settings.Get("rpPassword", settings.Get("rpPsk", Placeholder));
        }

        /// <summary>
        /// The radio's answer over XNL; program mode 7 marks that the radio goes to RP mode.
        /// </summary>
        private byte[] AnswerOverXnl(byte[] request)
        {
            if (request.Length >= 3 && ((request[0] << 8) | request[1]) == ProgramMode && request[2] == RpMode)
            {
                rpModeRequested = true;
            }
            return radio.Answer(request);
        }

        private static byte[] ReadFrame(Stream stream)
        {
            byte[] size = ReadExactly(stream, 2);
            return size == null ? null : ReadExactly(stream, (size[0] << 8) | size[1]);
        }

        private static void WriteFrame(Stream stream, byte[] message)
        {
            byte[] frame = new byte[2 + message.Length];
            frame[0] = (byte)(message.Length >> 8);
            frame[1] = (byte)message.Length;
            Buffer.BlockCopy(message, 0, frame, 2, message.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        internal static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private static uint ReadLong(byte[] bytes, int start)
        {
            return ((uint)bytes[start] << 24) | ((uint)bytes[start + 1] << 16) | ((uint)bytes[start + 2] << 8) | bytes[start + 3];
        }

        /// <summary>
        /// The TLS client with a pre-shared key, on the cipher suite the PC's P2P listener offers.
        /// </summary>
        private sealed class PskClient : PskTlsClient
        {
            public PskClient(TlsPskIdentity identity)
                : base(identity)
            {
            }

            public override int[] GetCipherSuites()
            {
                return new[] { CipherSuite.TLS_PSK_WITH_AES_256_CBC_SHA };
            }
        }
    }
}
