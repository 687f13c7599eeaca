// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The MNIS gateway between the PC and the radio over the air: TCP on the stand-in's address,
    /// port `mnisPort` (0 = a free port, see Port). Each frame, both ways, is the length of what
    /// follows (2 bytes, big-endian), the radio's IPv4 address (4 bytes), its port (2 bytes,
    /// big-endian) and the data. Data for the stand-in's address goes to the service on that port,
    /// and its answer comes back in a frame from the same address and port; data for any other radio
    /// or port gets no answer.
    /// </summary>
    public class MnisGateway : IDisposable
    {
        private readonly StandInSettings settings;
        private readonly TcpListener listener;
        private readonly Thread acceptThread;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Dictionary<int, Func<byte[], byte[]>> services = new Dictionary<int, Func<byte[], byte[]>>();

        public MnisGateway(StandInSettings settings)
        {
            this.settings = settings;
            listener = new TcpListener(IPAddress.Parse(settings.Address), settings.GetInt("mnisPort", 0));
            listener.Start();
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "stand-in MNIS gateway" };
            acceptThread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Puts a service of the radio on one of its ports.
        /// </summary>
        public void Serve(int port, Func<byte[], byte[]> service)
        {
            lock (services)
            {
                services[port] = service;
            }
        }

        public void Dispose()
        {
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
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Relay(client)) { IsBackground = true, Name = "stand-in MNIS connection" }.Start();
                }
            }
            catch (SocketException)
            {
                // Stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Relay(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] address = IPAddress.Parse(settings.Address).GetAddressBytes();
                var header = new byte[2];
                while (ReadExactly(stream, header))
                {
                    var body = new byte[header[0] << 8 | header[1]];
                    if (body.Length < 6 || !ReadExactly(stream, body))
                    {
                        break;
                    }
                    int port = body[4] << 8 | body[5];
                    Func<byte[], byte[]> service;
                    lock (services)
                    {
                        services.TryGetValue(port, out service);
                    }
                    if (service == null || body[0] != address[0] || body[1] != address[1] || body[2] != address[2] || body[3] != address[3])
                    {
                        continue;
                    }
                    var data = new byte[body.Length - 6];
                    Buffer.BlockCopy(body, 6, data, 0, data.Length);
                    byte[] answer = service(data);
                    if (answer == null)
                    {
                        continue;
                    }
                    var frame = new byte[8 + answer.Length];
                    frame[0] = (byte)((6 + answer.Length) >> 8);
                    frame[1] = (byte)(6 + answer.Length);
                    Buffer.BlockCopy(body, 0, frame, 2, 6);
                    Buffer.BlockCopy(answer, 0, frame, 8, answer.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    return false;
                }
                read += count;
            }
            return true;
        }
    }
}
