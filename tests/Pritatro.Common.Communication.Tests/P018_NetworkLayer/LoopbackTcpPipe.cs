using System;
using System.IO;
using System.Net.Sockets;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.Tests.P018_NetworkLayer
{
    /// <summary>
    /// A TCP pipe to 127.0.0.1 framed as 007's TcpCommPipe frames it (two-byte big-endian length);
    /// 007's TcpClientCommPipe is not in the build yet. Only the members the network layer calls work.
    /// </summary>
    internal class LoopbackTcpPipe : ICommunicationPipe
    {
        private readonly int port;
        private TcpClient client;
        private NetworkStream stream;

        public LoopbackTcpPipe(int port)
        {
            this.port = port;
        }

        public int ReceiveTimeout { get; set; }

        public bool IsOpen { get; set; }

        public int AvailableReadBytesCount
        {
            get { return client.Available; }
        }

        public void OpenPort(int timeout)
        {
            client = new TcpClient { NoDelay = true };
            client.Connect("127.0.0.1", port);
            stream = client.GetStream();
            IsOpen = true;
        }

        public void ClosePort()
        {
            client?.Close();
            IsOpen = false;
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            byte[] frame = new byte[length + 2];
            frame[0] = (byte)(length >> 8);
            frame[1] = (byte)length;
            Buffer.BlockCopy(buffer, start, frame, 2, length);
            stream.Write(frame, 0, frame.Length);
        }

        public byte[] ReceiveData(int timeout)
        {
            stream.ReadTimeout = timeout > 0 ? timeout : System.Threading.Timeout.Infinite;
            byte[] size = Read(2);
            return Read((size[0] << 8) + size[1]);
        }

        private byte[] Read(int length)
        {
            byte[] buffer = new byte[length];
            try
            {
                for (int read = 0; read < length;)
                {
                    int count = stream.Read(buffer, read, length - read);
                    if (count <= 0)
                    {
                        throw new CommonCommunicationException(CommonCommunicationErrorCode.SocketReadFailed);
                    }
                    read += count;
                }
            }
            catch (IOException ex)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.PortReadFailed, ex);
            }
            return buffer;
        }

        public byte[] ReceiveData() { throw new NotSupportedException(); }
        public int ReceiveData(byte[] buffer, int start) { throw new NotSupportedException(); }
        public int ReceiveData(byte[] buffer, int start, int timeout) { throw new NotSupportedException(); }
        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength) { throw new NotSupportedException(); }
        public byte[] RequestData(byte[] buffer, int start, int length) { throw new NotSupportedException(); }
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout) { throw new NotSupportedException(); }
        public byte[] PeekData(int length, int timeOut) { throw new NotSupportedException(); }
        public Stream GetStream() { return stream; }
    }
}
