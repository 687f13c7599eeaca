// Stand-in for the MNIS service library (outside code, not served by a registry): a TCP client of
// the gateway. Each frame, both ways: length of what follows (2 bytes, big-endian), the radio's
// IPv4 address (4 bytes), its port (2 bytes, big-endian), the data.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Pritatro.Common.Communication.Mnis.Interfaces;

namespace Pritatro.Common.Communication.Mnis.Factory
{
    /// <summary>
    /// Relays data between the PC and radios through an MNIS gateway over one TCP connection.
    /// </summary>
    internal sealed class MnisService : IMnisService
    {
        private readonly ConcurrentDictionary<IPEndPoint, BlockingCollection<byte[]>> received =
            new ConcurrentDictionary<IPEndPoint, BlockingCollection<byte[]>>();

        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource stopped = new CancellationTokenSource();
        private TcpClient client;
        private NetworkStream stream;

        public async Task StartAsync(IPAddress mnisIPAddress, int mnisPort)
        {
            this.client = new TcpClient(mnisIPAddress.AddressFamily);
            await this.client.ConnectAsync(mnisIPAddress, mnisPort).ConfigureAwait(false);
            this.stream = this.client.GetStream();
            _ = Task.Run(() => this.ReadFrames());
        }

        public bool IsConnected()
        {
            return this.client != null && this.client.Connected && !this.stopped.IsCancellationRequested;
        }

        public void SubscribeForDataRXReceived(IPEndPoint radio)
        {
            this.received.GetOrAdd(radio, r => new BlockingCollection<byte[]>());
        }

        /// <summary>
        /// Throws IOException when the connection ends first.
        /// </summary>
        public byte[] Receive(IPEndPoint radio)
        {
            BlockingCollection<byte[]> queue = this.received.GetOrAdd(radio, r => new BlockingCollection<byte[]>());
            try
            {
                return queue.Take(this.stopped.Token);
            }
            catch (OperationCanceledException)
            {
                throw new IOException("The MNIS connection is closed.");
            }
        }

        public async Task SendDataAsync(byte[] data, IPEndPoint radio)
        {
            if (!this.IsConnected())
            {
                throw new IOException("The MNIS connection is not open.");
            }

            byte[] frame = new byte[8 + data.Length];
            int length = 6 + data.Length;
            frame[0] = (byte)(length >> 8);
            frame[1] = (byte)length;
            Buffer.BlockCopy(radio.Address.GetAddressBytes(), 0, frame, 2, 4);
            frame[6] = (byte)(radio.Port >> 8);
            frame[7] = (byte)radio.Port;
            Buffer.BlockCopy(data, 0, frame, 8, data.Length);

            await this.sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await this.stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
            }
            finally
            {
                this.sendLock.Release();
            }
        }

        public void Stop()
        {
            this.stopped.Cancel();
            this.client?.Close();
        }

        private void ReadFrames()
        {
            try
            {
                byte[] header = new byte[2];
                while (ReadExactly(this.stream, header))
                {
                    byte[] body = new byte[(header[0] << 8) | header[1]];
                    if (body.Length < 6 || !ReadExactly(this.stream, body))
                    {
                        break;
                    }

                    byte[] address = new byte[4];
                    Buffer.BlockCopy(body, 0, address, 0, 4);
                    IPEndPoint radio = new IPEndPoint(new IPAddress(address), (body[4] << 8) | body[5]);
                    byte[] data = new byte[body.Length - 6];
                    Buffer.BlockCopy(body, 6, data, 0, data.Length);

                    BlockingCollection<byte[]> queue;
                    if (this.received.TryGetValue(radio, out queue))
                    {
                        queue.Add(data);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            this.stopped.Cancel();
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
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
