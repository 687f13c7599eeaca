/*
 * Adapts a reliable-UDP socket to the ICommunicationPipe contract. The constructors record the
 * endpoint, the config path and the socket. OpenPort loads RUDPConfigParams from that file,
 * applies them and the open timeout to the socket, and connects. The send, receive and request
 * methods then go through the socket and turn each non-OK RUDPReplyResult into a
 * CommonCommunicationException. The loaded config is kept in m_rudpConfigParams, which the
 * timeout-taking receive and request methods read, so OpenPort must succeed before those are
 * called. ClosePort drops the socket, so the next OpenPort builds a fresh one.
 */
using GeneralError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.RUDP;
using Pritatro.Common.LogUtility;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using VerifyUtility;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    public class RUDPCommPipe : ICommunicationPipe, IDisposable
    {
        private readonly IPAddress m_IPAddress;

        private readonly int m_PortNumber;

        private IRUDPSocket m_RudpSocket;

        /// <summary>
        /// Holds the reply from the latest Connect, Send or Receive, because each of those reports
        /// its status through this out field.
        /// </summary>
        private RUDPReplyResult m_RudpReply;

        /// <summary>
        /// Null until OpenPort runs; ReceiveData(int) and RequestData(..., timeout) read its
        /// ConnectivityParameters.
        /// </summary>
        private RUDPConfigParams m_rudpConfigParams;

        private readonly string m_configFilePath;

        private bool m_IsDisposed;

        private readonly IRawSocketWrapper m_RawSocketWrapper;

        private readonly ILog m_Logger;

        /// <summary>
        /// Runs once, before the type is first used, so the check applies no matter which
        /// constructor is called.
        /// </summary>
        static RUDPCommPipe()
        {
            AssemblyValidator.IsCallerAuthorized();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal RUDPCommPipe(IPAddress ipAddress, int portNumber, string configFilePath, int receiveTimeout = 5000, IRUDPSocket rudpSocket = null)
        {
            // Accepts ports 0 through 65535 inclusive; ipAddress is stored without a check.
            if (portNumber < 0 || portNumber > 65535)
            {
                throw new GeneralException(GeneralErrorCode.GeneralExceptionCode_BadArgument);
            }
            m_IPAddress = ipAddress;
            m_PortNumber = portNumber;
            ReceiveTimeout = receiveTimeout;
            m_RudpSocket = rudpSocket;
            m_configFilePath = configFilePath;
        }

        public RUDPCommPipe(IPAddress ipAddress, int portNumber, string configFilePath, int receiveTimeout = 5000, IRawSocketWrapper rawSocketWrapper = null, ILog logger = null)
        {
            if (portNumber < 0 || portNumber > 65535)
            {
                throw new GeneralException(GeneralErrorCode.GeneralExceptionCode_BadArgument);
            }
            m_IPAddress = ipAddress;
            m_PortNumber = portNumber;
            ReceiveTimeout = receiveTimeout;
            // The socket is built at construction here, so SendData's null guard passes before
            // OpenPort; ClosePort later sets it to null.
            m_RudpSocket = new RUDPSocket(rawSocketWrapper, logger);
            m_RawSocketWrapper = rawSocketWrapper;
            m_Logger = logger;
            m_configFilePath = configFilePath;
        }

        public int ReceiveTimeout { get; set; }

        public bool IsOpen { get; set; }

        public void OpenPort(int timeout)
        {
            if (m_RudpSocket == null)
            {
                m_RudpSocket = new RUDPSocket(m_RawSocketWrapper, m_Logger);
            }
            // Reopening a connected socket is refused rather than reconnected.
            if (m_RudpSocket.State == RUDPSockState.SOCKSTATE_CONNECTED)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.PortAlreadyOpen);
            }
            m_rudpConfigParams = new RUDPConfigParams();
            // Every failure inside this block ends up as SetSocketOptionFailed with the original
            // as inner exception, including the OpenPortFailed thrown for a non-OK Connect reply.
            try
            {
                m_rudpConfigParams.LoadConfig(m_configFilePath);
                m_RudpSocket.SetSocketOpt(m_rudpConfigParams);
                m_RudpSocket.SetOpenTimeout(timeout);
                m_RudpReply = m_RudpSocket.Connect(m_IPAddress, m_PortNumber);
                if (m_RudpReply != RUDPReplyResult.RUDP_REPLY_OK)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.OpenPortFailed);
                }
            }
            catch (Exception innerException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SetSocketOptionFailed, innerException);
            }
            // Reached only when Connect replied RUDP_REPLY_OK.
            IsOpen = true;
        }

        public void ClosePort()
        {
            if (m_RudpSocket != null)
            {
                // Setting the field to null afterwards makes the next OpenPort create a new
                // socket, and makes SendData and the timeout receive report PortNotOpen.
                m_RudpSocket.Close();
                m_RudpSocket = null;
            }
            IsOpen = false;
        }

        public void SendData(byte[] buffer, int start, int length)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(m_RudpSocket, CommonCommunicationError.CommonCommunicationErrorCode.PortNotOpen);
            try
            {
                // A short byte count and a non-OK reply are both treated as failure. The exception
                // thrown here is caught by the general catch below and rewrapped as SendingFailed.
                if (m_RudpSocket.Send(buffer, start, length, out m_RudpReply) != length || m_RudpReply != RUDPReplyResult.RUDP_REPLY_OK)
                {
                    throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendingFailed);
                }
            }
            catch (TimeoutException innerException)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendingTimeout, innerException);
            }
            catch (Exception innerException2)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.SendingFailed, innerException2);
            }
        }

        public byte[] ReceiveData()
        {
            byte[] array = m_RudpSocket.Receive(out m_RudpReply);
            if (m_RudpReply != RUDPReplyResult.RUDP_REPLY_OK)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.ReceivingFailed);
            }
            return array;
        }

        public byte[] ReceiveData(int timeout)
        {
            CommonCommunicationError.CommonCommunicationErrorHelper.CheckIfParameterIsNull(m_RudpSocket, CommonCommunicationError.CommonCommunicationErrorCode.PortNotOpen);
            // The effective receive timeout is the larger of the configured one and the argument.
            // For example, with a config value of 3000, a timeout of 1000 gives 3000 and a timeout
            // of 5000 gives 5000.
            if (m_rudpConfigParams.ConnectivityParameters.ReceiveTimeout > timeout)
            {
                m_RudpSocket.SetReceiveTimeout(m_rudpConfigParams.ConnectivityParameters.ReceiveTimeout);
            }
            else
            {
                m_RudpSocket.SetReceiveTimeout(timeout);
            }
            return ReceiveData();
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            throw new NotImplementedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            throw new NotImplementedException();
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            throw new NotImplementedException();
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            // The send and receive use whatever receive timeout the socket already has.
            SendData(buffer, start, length);
            return ReceiveData();
        }

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            GeneralErrorHelper.CheckIfParameterIsNull(buffer, GeneralErrorCode.GeneralExceptionCode_ObjectNull);
            // Applies the same larger-of rule as ReceiveData(int) before sending, so the reply
            // wait that follows uses it.
            if (m_rudpConfigParams.ConnectivityParameters.ReceiveTimeout > timeout)
            {
                m_RudpSocket.SetReceiveTimeout(m_rudpConfigParams.ConnectivityParameters.ReceiveTimeout);
            }
            else
            {
                m_RudpSocket.SetReceiveTimeout(timeout);
            }
            SendData(buffer, start, length);
            return ReceiveData();
        }

        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotImplementedException();
        }

        public int AvailableReadBytesCount
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public Stream GetStream()
        {
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_IsDisposed makes repeat calls do nothing; the port is closed only on an explicit
        /// Dispose, not from a finalizer path.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_IsDisposed)
            {
                if (isDisposing)
                {
                    ClosePort();
                }
                m_IsDisposed = true;
            }
        }
    }
}
