// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using XnlAuthentication;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's XNL master on TCP (setting `xnlPort`, 0 = any free port; the bound port is written
    /// back to it). Each packet is framed by a two-byte big-endian length, as the library's TCP pipe
    /// sends it. The radio announces itself, challenges the device with an authentication key, checks
    /// its answer, connects it, runs the device init exchange, then acks each data message and answers
    /// it through <see cref="DataMessageHandler"/>.
    /// </summary>
    public class XnlRadioPeer : IDisposable
    {
        private const ushort MasterStatusBroadcast = 0x0002;
        private const ushort DeviceMasterQuery = 0x0003;
        private const ushort DeviceAuthKeyRequest = 0x0004;
        private const ushort DeviceAuthKeyReply = 0x0005;
        private const ushort DeviceConnectRequest = 0x0006;
        private const ushort DeviceConnectReply = 0x0007;
        private const ushort DataMessage = 0x000B;
        private const ushort DataMessageAck = 0x000C;

        private const byte XnlControl = 0x00;
        private const byte Xcmp = 0x01;

        private const ushort MasterAddress = 0x0001;
        private const int DeviceInitStatusOpcode = 0xB400;
        private const byte DeviceInitStatus = 0x00;
        private const byte DeviceInitComplete = 0x01;
        private const byte RFTransceiver = 0x01;

        private readonly StandInSettings settings;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly RandomNumberGenerator random = RandomNumberGenerator.Create();
        private TcpListener listener;
        private Thread acceptThread;
        private int connectionCount;

        public XnlRadioPeer(StandInSettings settings)
        {
            this.settings = settings;
            // Unless DataMessageHandler is replaced, each data message is answered by echoing its
            // own payload with the reply bit set on the opcode, so every request appears to
            // succeed. A real radio answers with its own data or status for each XCMP request.
            DataMessageHandler = ReplyWithRequest;
        }

        /// <summary>
        /// Answers the payload of a data message from a connected device; null sends no answer.
        /// The radio's message layer plugs in here.
        /// </summary>
        public Func<byte[], byte[]> DataMessageHandler { get; set; }

        public int Port { get; private set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Parse(settings.Address), settings.GetInt("xnlPort", 0));
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            settings.Set("xnlPort", Port);

            acceptThread = new Thread(Accept) { IsBackground = true, Name = "XNL radio peer" };
            acceptThread.Start();
        }

        public void Dispose()
        {
            if (listener == null)
            {
                return;
            }

            listener.Stop();
            lock (clients)
            {
                foreach (TcpClient client in clients)
                {
                    client.Close();
                }
                clients.Clear();
            }
            acceptThread.Join(2000);
            listener = null;
        }

        /// <summary>
        /// The default answer: the request with the reply bit set on its opcode.
        /// </summary>
        private static byte[] ReplyWithRequest(byte[] request)
        {
            byte[] reply = (byte[])request.Clone();
            if (reply.Length > 0)
            {
                reply[0] |= 0x80;
            }
            return reply;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    // Each answer goes out at once, not held back for the device's ack of the one before.
                    client.NoDelay = true;
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "XNL radio connection" }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Serves one device over a link another service has opened (framed the same way) until the
        /// device closes it or the link fails.
        /// </summary>
        public void Serve(Stream stream)
        {
            var connection = new Connection(stream, Interlocked.Increment(ref connectionCount));
            try
            {
                connection.Send(MasterStatusBroadcast, XnlControl, 0, 0, new byte[0]);
                while (true)
                {
                    Packet packet = connection.Read();
                    if (packet == null)
                    {
                        break;
                    }
                    Handle(connection, packet);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                Serve(client.GetStream());
            }
            finally
            {
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }

        private void Handle(Connection connection, Packet packet)
        {
            switch (packet.Opcode)
            {
                case DeviceMasterQuery:
                    connection.Send(MasterStatusBroadcast, XnlControl, 0, 0, new byte[0]);
                    break;
                case DeviceAuthKeyRequest:
                    connection.Challenge = new byte[8];
                    random.GetBytes(connection.Challenge);
                    byte[] keyReply = new byte[10];
                    WriteWord(keyReply, 0, connection.TemporaryAddress);
                    Buffer.BlockCopy(connection.Challenge, 0, keyReply, 2, 8);
                    connection.Send(DeviceAuthKeyReply, XnlControl, packet.Source, 0, keyReply);
                    break;
                case DeviceConnectRequest:
                    Connect(connection, packet);
                    break;
                case DataMessage:
                    connection.Send(DataMessageAck, packet.Protocol, packet.Source, packet.TransactionId, new byte[0], packet.Flags);
                    Answer(connection, packet);
                    break;
                default:
                    break;
            }
        }

        private void Connect(Connection connection, Packet packet)
        {
            byte[] reply = new byte[14];
            byte[] sent = null;
            if (connection.Challenge != null && packet.Payload.Length >= 12)
            {
                sent = new byte[8];
                Buffer.BlockCopy(packet.Payload, 4, sent, 0, 8);
            }

            bool accepted = sent != null && XnlAuthenticator.ValidateEncryptedAuthKey(sent, connection.Challenge);
            connection.Challenge = null;
            if (accepted)
            {
                reply[0] = 1;
                reply[1] = (byte)connection.Number;
                WriteWord(reply, 2, connection.DeviceAddress);
                WriteWord(reply, 4, connection.DeviceAddress);
                Buffer.BlockCopy(XnlAuthenticator.EncryptAuthKey(sent), 0, reply, 6, 8);
            }
            connection.Send(DeviceConnectReply, XnlControl, packet.Source, 0, reply);

            if (accepted)
            {
                connection.Send(DataMessage, Xcmp, connection.DeviceAddress, connection.NextTransactionId(), DeviceInitStatusPayload(DeviceInitStatus));
            }
        }

        private void Answer(Connection connection, Packet packet)
        {
            byte[] payload = packet.Payload;
            if (payload.Length >= 2 && ((payload[0] << 8) | payload[1]) == DeviceInitStatusOpcode)
            {
                // The device has told its own init status: the radio's init is complete.
                connection.Send(DataMessage, Xcmp, packet.Source, connection.NextTransactionId(), DeviceInitStatusPayload(DeviceInitComplete));
                return;
            }

            Func<byte[], byte[]> handler = DataMessageHandler;
            byte[] reply = handler == null ? null : handler(payload);
            if (reply != null)
            {
                connection.Send(DataMessage, Xcmp, packet.Source, packet.TransactionId, reply);
            }
        }

        private static byte[] DeviceInitStatusPayload(byte initType)
        {
            // opcode(2), XCMP version(4), init type(1), device type(1), three bytes of device status
            byte[] payload = new byte[11];
            payload[0] = (byte)(DeviceInitStatusOpcode >> 8);
            payload[1] = (byte)(DeviceInitStatusOpcode & 0xFF);
            payload[6] = initType;
            payload[7] = RFTransceiver;
            return payload;
        }

        private static void WriteWord(byte[] bytes, int start, int word)
        {
            bytes[start] = (byte)(word >> 8);
            bytes[start + 1] = (byte)word;
        }

        private static ushort ReadWord(byte[] bytes, int start)
        {
            return (ushort)((bytes[start] << 8) | bytes[start + 1]);
        }

        private class Packet
        {
            public ushort Opcode;
            public byte Protocol;
            public byte Flags;
            public ushort Destination;
            public ushort Source;
            public ushort TransactionId;
            public byte[] Payload;
        }

        /// <summary>
        /// One connected device: its addresses, the pending challenge and the framed stream.
        /// </summary>
        private class Connection
        {
            private readonly Stream stream;
            private byte flags;
            private byte transactionCounter;

            public Connection(Stream stream, int number)
            {
                this.stream = stream;
                Number = number;
                TemporaryAddress = (ushort)(0xFF00 + (number & 0xFF));
                DeviceAddress = (ushort)(0x0100 + (number & 0xFF));
            }

            public int Number { get; private set; }

            public ushort TemporaryAddress { get; private set; }

            public ushort DeviceAddress { get; private set; }

            public byte[] Challenge { get; set; }

            public ushort NextTransactionId()
            {
                transactionCounter++;
                return (ushort)((MasterAddress << 8) | transactionCounter);
            }

            /// <summary>
            /// Data messages carry a rolling flag value; control messages carry none.
            /// </summary>
            public void Send(ushort opcode, byte protocol, ushort destination, ushort transactionId, byte[] payload)
            {
                if (opcode == DataMessage)
                {
                    flags = (byte)((flags + 1) % 8);
                }
                Send(opcode, protocol, destination, transactionId, payload, opcode == DataMessage ? flags : (byte)0);
            }

            public void Send(ushort opcode, byte protocol, ushort destination, ushort transactionId, byte[] payload, byte packetFlags)
            {
                int length = 12 + payload.Length;
                byte[] frame = new byte[2 + length];
                WriteWord(frame, 0, length);
                WriteWord(frame, 2, opcode);
                frame[4] = protocol;
                frame[5] = packetFlags;
                WriteWord(frame, 6, destination);
                WriteWord(frame, 8, MasterAddress);
                WriteWord(frame, 10, transactionId);
                WriteWord(frame, 12, payload.Length);
                Buffer.BlockCopy(payload, 0, frame, 14, payload.Length);
                stream.Write(frame, 0, frame.Length);
            }

            /// <summary>
            /// Reads one framed packet; null when the device has closed the connection.
            /// </summary>
            public Packet Read()
            {
                byte[] size = ReadExactly(2);
                if (size == null)
                {
                    return null;
                }
                byte[] bytes = ReadExactly(ReadWord(size, 0));
                if (bytes == null || bytes.Length < 12)
                {
                    return null;
                }

                int payloadLength = Math.Min(ReadWord(bytes, 10), bytes.Length - 12);
                var packet = new Packet
                {
                    Opcode = ReadWord(bytes, 0),
                    Protocol = bytes[2],
                    Flags = bytes[3],
                    Destination = ReadWord(bytes, 4),
                    Source = ReadWord(bytes, 6),
                    TransactionId = ReadWord(bytes, 8),
                    Payload = new byte[payloadLength]
                };
                Buffer.BlockCopy(bytes, 12, packet.Payload, 0, payloadLength);
                return packet;
            }

            private byte[] ReadExactly(int count)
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
        }
    }
}
