/*
 * Provides an ICommunicationPipe over a loopback TcpClient that sits under the TLS layer on both
 * ends of a test connection. On the client end, the endpoint constructor is used and OpenPort
 * connects. On the server end, the constructor wraps a client that has already been accepted and
 * the pipe is open at once. SendData and the four-argument ReceiveData move bytes directly on the
 * socket's NetworkStream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.Tests.P007_Tls
{
    /// <summary>
    /// A bare pipe over a loopback TCP socket for the TLS tests: raw bytes, no framing, and only
    /// the calls the TLS layer makes.
    /// </summary>
    internal sealed class SocketPipe : ICommunicationPipe
    {
        /// <summary>
        /// Set only by the endpoint constructor and read only by OpenPort.
        /// </summary>
        private readonly IPEndPoint remote;
        private TcpClient client;

        public SocketPipe(IPEndPoint remote)
        {
            this.remote = remote;
        }

        /// <summary>
        /// An accepted connection is already live, so IsOpen starts true and OpenPort is not called
        /// on this form.
        /// </summary>
        public SocketPipe(TcpClient accepted)
        {
            client = accepted;
            IsOpen = true;
        }

        public int ReceiveTimeout { get; set; } = 5000;

        public bool IsOpen { get; set; }

        /// <summary>
        /// Reads from the client, so it needs OpenPort to have run or the accepted-client
        /// constructor to have been used.
        /// </summary>
        public int AvailableReadBytesCount => client.Available;

        /// <summary>
        /// Each call creates a fresh TcpClient, and Connect blocks until it connects or throws.
        /// </summary>
        public void OpenPort(int timeout)
        {
            client = new TcpClient();
            client.Connect(remote);
            IsOpen = true;
        }

        public void ClosePort()
        {
            // The null-conditional lets a pipe that never opened still be marked closed.
            client?.Close();
            IsOpen = false;
        }

        public void SendData(byte[] buffer, int start, int length) => client.GetStream().Write(buffer, start, length);

        /// <summary>
        /// Fills buffer from start until expectedlength bytes are in or the stream ends and Read
        /// returns 0, then returns the count. For example, asking for 3 when the peer sends 2 and
        /// closes returns 2. A timeout of 0 or less waits without limit.
        /// </summary>
        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            NetworkStream stream = client.GetStream();
            stream.ReadTimeout = timeout > 0 ? timeout : Timeout.Infinite;
            int read = 0;
            while (read < expectedlength)
            {
                int count = stream.Read(buffer, start + read, expectedlength - read);
                if (count == 0)
                {
                    break;
                }

                read += count;
            }

            return read;
        }

        public byte[] ReceiveData() => throw new NotSupportedException();

        public byte[] ReceiveData(int timeout) => throw new NotSupportedException();

        public int ReceiveData(byte[] buffer, int start) => throw new NotSupportedException();

        public int ReceiveData(byte[] buffer, int start, int timeout) => throw new NotSupportedException();

        public byte[] RequestData(byte[] buffer, int start, int length) => throw new NotSupportedException();

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout) => throw new NotSupportedException();

        public byte[] PeekData(int length, int timeOut) => throw new NotSupportedException();

        public Stream GetStream() => throw new NotSupportedException();
    }
}
