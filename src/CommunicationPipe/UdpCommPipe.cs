namespace Pritatro.Common.Communication.CommunicationPipe
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;

    using Pritatro.Common.Communication.CommonUtil;

    using Trace = System.Diagnostics.Trace;

    /// <summary>
    /// Summary description for UdpCommPipe.
    /// </summary>
    public class UdpCommPipe : ICommunicationPipe
    {
        private readonly int m_localPortNumber;

        private readonly int m_remotePortNumber;

        private readonly IPAddress m_remoteIPAddress;

        private UdpClient m_UdpClient;

        private bool m_IsDisposed;

        /// <summary>
        /// Initializes static members of the <see cref="UdpCommPipe"/> class.
        /// </summary>
        static UdpCommPipe()
        {
            // Runs once, before the type is first used; if it throws, the type cannot be used at
            // all.
            VerifyUtility.AssemblyValidator.IsCallerAuthorized();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpCommPipe"/> class.
        /// </summary>
        /// <param name="localPortNumber">The local port number.</param>
        /// <param name="remotePortNumber">The remote port number.</param>
        /// <param name="remoteIPAddress">The remote IP address.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        public UdpCommPipe(int localPortNumber, int remotePortNumber, IPAddress remoteIPAddress, int receiveTimeout)
        {
            // Both ports must be 0 through 65535. A local port of 0 lets the system pick a free
            // port when the socket is bound.
            if (remotePortNumber < 0 || remotePortNumber > 0xFFFF)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange); 
            }

            if (localPortNumber < 0 || localPortNumber > 0xFFFF)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange); 
            }

            this.m_localPortNumber = localPortNumber;
            this.m_remotePortNumber = remotePortNumber;
            // The remote address is kept as given; ReceiveData compares every sender against it.
            this.m_remoteIPAddress = remoteIPAddress;

            this.ReceiveTimeout = receiveTimeout;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpCommPipe"/> class.
        /// </summary>
        /// <param name="localPortNumber">The local port number.</param>
        /// <param name="remotePortNumber">The remote port number.</param>
        /// <param name="remoteIPAddress">The remote IP address.</param>
        public UdpCommPipe(int localPortNumber, int remotePortNumber, IPAddress remoteIPAddress)
            : this(localPortNumber, remotePortNumber, remoteIPAddress, Constants.DefaultReceiveTimeout)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpCommPipe"/> class.
        /// </summary>
        /// <param name="remotePortNumber">The remote port number.</param>
        /// <param name="remoteIPAddress">The remote IP address.</param>
        public UdpCommPipe(int remotePortNumber, IPAddress remoteIPAddress)
            : this(0, remotePortNumber, remoteIPAddress, Constants.DefaultReceiveTimeout)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpCommPipe"/> class.
        /// </summary>
        /// <param name="remotePortNumber">The remote port number.</param>
        /// <param name="remoteIPAddress">The remote IP address.</param>
        /// <param name="receiveTimeout">The receive timeout.</param>
        public UdpCommPipe(int remotePortNumber, IPAddress remoteIPAddress, int receiveTimeout)
            : this(0, remotePortNumber, remoteIPAddress, receiveTimeout)
        {
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="UdpCommPipe"/> is reclaimed by garbage collection.
        /// </summary>
        ~UdpCommPipe()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Gets or sets ReceiveTimeout.
        /// </summary>
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// Opens the port.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void OpenPort(int timeout)
        {
            // Calling OpenPort on an open pipe throws instead of replacing the socket.
            if (this.m_UdpClient != null)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.IsOpenAlready);
            }

            try
            {
                this.m_UdpClient = new UdpClient(this.m_localPortNumber);

                // Logs the bound port, which shows the port the system chose when the local port
                // was 0.
                TraceLogger.Instance.WriteVerbose(
                    "Open UDP local port for Fxp Comm: "
                    + ((IPEndPoint)this.m_UdpClient.Client.LocalEndPoint).Port);

                // IPAddress != compares references, so Connect is skipped only for the
                // IPAddress.Any instance itself. Once connected, SendData goes to the fixed
                // remote, SendDataTo fails with InvalidOperationException from UdpClient, and the
                // socket drops datagrams from other senders.
                if (this.m_remoteIPAddress != IPAddress.Any)
                {
                    this.m_UdpClient.Connect(this.m_remoteIPAddress, this.m_remotePortNumber);
                }
            }
            catch (SocketException socketException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.OpenFailed, socketException);
            }

            // IsOpen becomes true only after binding and any Connect have succeeded.
            this.IsOpen = true;
        }

        /// <summary>
        /// Closes the port.
        /// </summary>
        public void ClosePort()
        {
            if (this.m_UdpClient != null)
            {
                this.m_UdpClient.Close();
                this.m_UdpClient = null;
            }

            this.IsOpen = false;
        }

        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        public void SendData(byte[] buffer, int start, int length)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(
                this.m_UdpClient, 
                CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            
            // UdpClient.Send always sends from index 0, so the slice is copied into its own array.
            // A null buffer or bad range fails in BlockCopy and is not wrapped.
            byte[] data = new byte[length];

            Buffer.BlockCopy(buffer, start, data, 0, length);

            try
            {
                // Each call sends exactly one datagram of length bytes.
                this.m_UdpClient.Send(data, length); // Bytes sent
            }
            catch (SocketException socketException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortWriteFailed, socketException);
            }
        }

        /// <summary>
        /// Sends the data to.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="targetEndPoint">The target end point.</param>
        public void SendDataTo(byte[] buffer, int start, int length, IPEndPoint targetEndPoint)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(
                this.m_UdpClient, 
                CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);

            byte[] data = new byte[length];

            Buffer.BlockCopy(buffer, start, data, 0, length);

            try
            {
                // targetEndPoint can be used only when OpenPort did not connect the socket.
                this.m_UdpClient.Send(data, length, targetEndPoint); // Bytes sent
            }
            catch (SocketException socketException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortWriteFailed, socketException);
            }
        }

        /// <summary>
        /// Receives the data from.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="sourceIPEndPoint">The source IP end point.</param>
        /// <returns>byte[].</returns>
        public byte[] ReceiveDataFrom(int timeout, ref IPEndPoint sourceIPEndPoint)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(
                this.m_UdpClient, 
                CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            
            byte[] returnBytes = null;
            // The socket timeout is saved here and restored in finally, so a per-call timeout
            // never outlives the call. A timeout of 0 waits indefinitely.
            int oldTimeout = this.m_UdpClient.Client.ReceiveTimeout;

            try
            {
                this.m_UdpClient.Client.ReceiveTimeout = timeout;
                // Receive overwrites sourceIPEndPoint with the actual sender.
                returnBytes = this.m_UdpClient.Receive(ref sourceIPEndPoint); // Bytes Received
            }
            catch (Exception exc)
            {
                SocketException socketException = exc as SocketException;
                // Only a timeout gets its own error code. Everything else, including a socket
                // closed during the wait, becomes PortReadFailed.
                if (socketException != null && socketException.SocketErrorCode == SocketError.TimedOut)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReceiveTimeOut, exc);
                }

                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortReadFailed, exc);
            }
            finally
            {
                UdpClient client = this.m_UdpClient;
                Socket socket = client != null ? client.Client : null;
                if (socket != null)
                {
                    try
                    {
                        socket.ReceiveTimeout = oldTimeout;
                    }
                    catch (ObjectDisposedException)
                    {
                        // The socket was closed during the receive; there is nothing to restore.
                    }
                }
            }

            return returnBytes;
        }

        /// <summary>
        /// Receives the data from.
        /// </summary>
        /// <param name="sourceIPEndPoint">The source IP end point.</param>
        /// <returns>byte[].</returns>
        public byte[] ReceiveDataFrom(ref IPEndPoint sourceIPEndPoint)
        {
            try
            {
                // Uses whatever socket timeout is currently set.
                return this.m_UdpClient.Receive(ref sourceIPEndPoint);
            }
            catch (SocketException socketException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortReadFailed, socketException);
            }
        }

        /// <summary>
        /// Receives the data from.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>byte[].</returns>
        public byte[] ReceiveDataFrom(int timeout)
        {
            try
            {
                // This timeout stays set after the call, and the sender's address is discarded.
                this.m_UdpClient.Client.ReceiveTimeout = timeout;
                IPEndPoint recievedFrom = new IPEndPoint(IPAddress.Any, 0);
                return this.m_UdpClient.Receive(ref recievedFrom);
            }
            catch (SocketException socketException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortReadFailed, socketException);
            }
        }

        /// <summary>
        /// Receives data.
        /// </summary>
        /// <returns>byte[].</returns>
        public byte[] ReceiveData()
        {
            return this.ReceiveData(this.ReceiveTimeout);
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>byte[].</returns>
        public byte[] ReceiveData(int timeout)
        {
            // The endpoint starts as the expected remote but is replaced by the real sender during
            // the receive.
            IPEndPoint recievedFrom = new IPEndPoint(this.m_remoteIPAddress, this.m_remotePortNumber);
            byte[] tempBuffer = this.ReceiveDataFrom(timeout, ref recievedFrom);

            // A datagram from any other address or port has already been consumed when it is
            // rejected; it is not put back.
            if (!recievedFrom.Address.Equals(this.m_remoteIPAddress) || (recievedFrom.Port != this.m_remotePortNumber))
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UdpDataRejected);
            }

            return tempBuffer;
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <returns>int.</returns>
        public int ReceiveData(byte[] buffer, int start)
        {
            return this.ReceiveData(buffer, start, this.ReceiveTimeout);
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>int.</returns>
        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(
                m_UdpClient, 
                CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            GeneralError.GeneralErrorHelper.CheckIfParameterIsNull(buffer, GeneralError.GeneralErrorCode.ParameterIsNull);

            byte[] res = this.ReceiveData(timeout);
            // The whole datagram is received before the buffer is checked, so a buffer too small
            // for it loses the datagram.
            if (start < 0 || res.Length > buffer.Length - start)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange);
            }

            Buffer.BlockCopy(res, 0, buffer, start, res.Length);
            return res.Length;
        }

        /// <summary>
        /// Receives the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="expectedlength">The expectedlength.</param>
        /// <returns>int.</returns>
        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NotImplemented);
        }

        /// <summary>
        /// Requests the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <returns>byte[].</returns>
        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            return this.RequestData(buffer, start, length, this.ReceiveTimeout);
        }

        /// <summary>
        /// Requests the data.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>byte[].</returns>
        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            // Errors from either step pass through unchanged; a failed send skips the receive.
            this.SendData(buffer, start, length);
            return this.ReceiveData(timeout);
        }

        /// <summary>
        /// Peeks the data.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <param name="timeOut">The time out.</param>
        /// <returns>byte[].</returns>
        public byte[] PeekData(int length, int timeOut)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(
                m_UdpClient, 
                CommonCommunicationError.CommonCommunicationErrorCode.NotOpen);
            
            try
            {
                // The array is always length bytes long, and Peek leaves the datagram queued for
                // the next receive.
                byte[] ReceivedData = new byte[length];
                this.m_UdpClient.Client.Receive(ReceivedData, length, SocketFlags.Peek);
                return ReceivedData;
            }
            catch (ArgumentOutOfRangeException exp)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.ValueOutOfRange, exp);
            }
            catch (SocketException exp)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortPeekFailed, exp);
            }
            catch (System.Security.SecurityException exp)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortPeekFailed, exp);
            }
        }

        /// <summary>
        /// Gets AvailableReadBytesCount.
        /// </summary>
        public int AvailableReadBytesCount
        {
            get
            {
                return this.m_UdpClient.Available;
            }
        }

        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <returns>Stream.</returns>
        public Stream GetStream()
        {
            // UDP has no stream, so callers always get null from this pipe.
            return null;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the resources associated with this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources associated with this object.
        /// </summary>
        /// <param name="isDisposing">Indicates whether this is called because of dispose.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!this.m_IsDisposed)
            {
                // Only an explicit Dispose closes the socket; the finalizer path leaves it alone.
                if (isDisposing)
                {
                    this.ClosePort();
                }

                this.m_IsDisposed = true;
            }
        }

        #endregion

        #region ICommunicationPipe Members

        /// <summary>
        /// Gets or sets a value indicating whether is open.
        /// </summary>
        public bool IsOpen { get; set; }

        #endregion
    }
}
