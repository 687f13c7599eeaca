/*
 * Serves as the listening side of the TCP pipe. It binds a TcpListener to a local address and
 * port, waits for one incoming connection, and gives that connection's client and stream to the
 * base class, which then handles framing, sending and receiving. OpenPort runs Listen and then
 * Accept, and sets IsOpen only when both succeed. ClosePort first lets the base class close the
 * stream and client, then stops the listener and releases the port number through TCPPortManager.
 */
namespace Pritatro.Common.Communication.CommunicationPipe
{
    using System;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;

    using Pritatro.Common.Communication.CommonUtil;
    using Pritatro.Common.Communication.PCRRemoteProgramming;

    /// <summary>
    /// Summary description for TcpListenerCommPipe.
    /// </summary>
    public class TcpListenerCommPipe : TcpCommPipe
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TcpListenerCommPipe"/> class.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        public TcpListenerCommPipe(IPAddress ipAddress, int portNumber, int receiveTimeout)
        {
            // The allowed range is 0 to 65535 inclusive, so a value such as 70000 throws
            // ValueOutOfRange.
            if (portNumber < 0 || portNumber > 0xFFFF)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange);
            }

            this.LocalIPAddress = ipAddress;
            this.LocalPortNumber = portNumber;
            // This value is also applied as the stream's ReadTimeout once Accept succeeds.
            this.ReceiveTimeout = receiveTimeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TcpListenerCommPipe"/> class.
        /// </summary>
        /// <param name="ipAddress">The ip address.</param>
        /// <param name="portNumber">The port number.</param>
        public TcpListenerCommPipe(IPAddress ipAddress, int portNumber)
            : this(ipAddress, portNumber, Constants.DefaultReceiveTimeout)
        {
        }

        /// <summary>
        /// Gets or sets Local IP Address.
        /// </summary>
        private IPAddress LocalIPAddress { get; set; }

        /// <summary>
        /// Gets or sets Local Port Number.
        /// </summary>
        internal int LocalPortNumber { get; private set; }

        private TcpListener TCPListener { get; set; }

        /// <summary>
        /// Opens the port.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public override void OpenPort(int timeout)
        {
            // Any leftover listener, client or stream makes this throw IsOpenAlready, so ClosePort
            // must run before the port is opened again.
            if (this.TCPListener != null || this.Client != null || this.Stream != null)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.IsOpenAlready);
            }

            // If Accept throws, the listener stays started and TCPListener stays set until
            // ClosePort stops it.
            this.Listen();
            this.Accept(timeout);

            this.IsOpen = true;
        }

        internal void Listen()
        {
            try
            {
                // A null address becomes IPAddress.Any, which listens on all local interfaces.
                if (this.LocalIPAddress == null)
                {
                    this.LocalIPAddress = IPAddress.Any;
                }

                this.TCPListener = new TcpListener(this.LocalIPAddress, this.LocalPortNumber);
                this.TCPListener.Start();
                Trace.WriteLine("TCP Listening Port : " + this.LocalPortNumber);
            }
            catch (SocketException e)
            {
                // If binding or starting fails, the port number is handed back to TCPPortManager
                // before the error is rethrown as OpenFailed.
                TCPPortManager.Instance.Release(this.LocalPortNumber);
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.OpenFailed, e);
            }
        }

        internal void Accept(int timeout)
        {
            try
            {
                IAsyncResult result = this.TCPListener.BeginAcceptTcpClient(null, null);
                // WaitOne takes the timeout in milliseconds and returns false if no client
                // connects in time, which leads to the TimeOut error.
                if (result.AsyncWaitHandle.WaitOne(timeout))
                {
                    this.Client = this.TCPListener.EndAcceptTcpClient(result);
                    this.Stream = this.Client.GetStream();
                    this.Stream.ReadTimeout = this.ReceiveTimeout;
                    Trace.WriteLine("TCP Listener Accepted connection.");
                }
                else
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.TimeOut);
                }
            }
            catch (SocketException e)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.OpenFailed, e);
            }
        }

        /// <summary>
        /// Close the port and socket connection
        /// </summary>
        public override void ClosePort()
        {
            // The base class disposes the stream and closes the client before the listener is
            // stopped.
            base.ClosePort();
            if (this.TCPListener != null)
            {
                try
                {
                    this.TCPListener.Stop();
                    // The port is released only if Stop did not throw.
                    TCPPortManager.Instance.Release(this.LocalPortNumber);
                }
                catch (SocketException e)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.CloseFailed, e);
                }

                // Clearing the field lets OpenPort's guard pass on the next open; this line is not
                // reached if Stop throws.
                this.TCPListener = null;
            }
        }
    }
}
