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
    /// XCMP straight over TCP, as a wired radio takes it on its USB network link: each request and
    /// answer is framed by a two-byte big-endian length (setting `xcmpPort`, 0 = any free port; the
    /// bound port is written back to it). Requests are answered by the radio's XCMP side.
    /// </summary>
    public class XcmpTcpService : IDisposable
    {
        private readonly Func<byte[], byte[]> answer;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly TcpListener listener;

        public XcmpTcpService(StandInSettings settings, Func<byte[], byte[]> answer)
        {
            this.answer = answer;
            listener = new TcpListener(IPAddress.Parse(settings.Address), settings.GetInt("xcmpPort", 0));
            listener.Start();
            settings.Set("xcmpPort", ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(Accept) { IsBackground = true, Name = "XCMP over TCP" }.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    lock (clients)
                    {
                        clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "XCMP connection" }.Start();
                }
            }
            catch (SocketException)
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
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] header = Read(stream, 2);
                    if (header == null)
                    {
                        break;
                    }
                    byte[] request = Read(stream, (header[0] << 8) | header[1]);
                    byte[] reply = request == null ? null : answer(request);
                    if (reply != null)
                    {
                        byte[] frame = new byte[reply.Length + 2];
                        frame[0] = (byte)(reply.Length >> 8);
                        frame[1] = (byte)reply.Length;
                        Buffer.BlockCopy(reply, 0, frame, 2, reply.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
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
                lock (clients)
                {
                    clients.Remove(client);
                }
                client.Close();
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int got = stream.Read(buffer, read, count - read);
                if (got == 0)
                {
                    return null;
                }
                read += got;
            }
            return buffer;
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }
    }
}
