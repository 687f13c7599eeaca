/*
 * Puts one RUDPConnection behind blocking calls. Each operation starts the connection's Begin
 * method and at once waits on the matching End method, then maps the outcome to an RUDPReplyResult
 * and logs the steps. Connect must succeed before Send and Receive carry data, and Close ends the
 * session, while Dispose only marks the object. Timeouts and options are written straight through
 * to the connection. Logging goes to the given ILog or, when none is given, to the shared trace
 * logger.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Pritatro.Common.LogUtility;

namespace Pritatro.Common.Communication.RUDP
{
    [ExcludeFromCodeCoverage]
    public class RUDPSocket : IDisposable, IRUDPSocket
    {
        /// <summary>
        /// Set in the constructor and never replaced, so the connection's state, timeouts and
        /// options live here for the socket's whole life.
        /// </summary>
        private readonly RUDPConnection _rudpConnection;
        private readonly ILog _logger;
        private bool m_IsDisposed;

        public RUDPSocket(IRawSocketWrapper rawSocketWrapper = null, ILog logger = null)
        {
            // Passing this lets the connection refer back to its socket; a null raw socket wrapper
            // or logger is passed on as it is.
            _rudpConnection = new RUDPConnection(this, logger, rawSocketWrapper);
            _logger = logger;
        }


        /////////////
        // Properties
        /////////////
        public RUDPSockState State => _rudpConnection.SockState;

        private int SendTimeout
        {
            get => _rudpConnection.SendTimeout;
            set => _rudpConnection.SendTimeout = value;
        }

        public void SetReceiveTimeout(int timeoutMs)
        {
            _rudpConnection.ReceiveTimeout = timeoutMs;
        }

        public void SetOpenTimeout(int timeoutMs)
        {
            _rudpConnection.OpenTimeout = timeoutMs;
        }

        private int CloseTimeout
        {
            get => _rudpConnection.CloseTimeout;
            set => _rudpConnection.CloseTimeout = value;
        }

        // Server-side function (Not supported)
        private static int Listen() => 1;

        // Server-side function (Not supported)
        private static int Bind() => 1;

        // Server-side function (Not supported)
        private static int Accept() => 1;

        /// <summary>
        /// ipAddr is formatted for the log before anything else, so a null address throws
        /// NullReferenceException instead of returning a result.
        /// </summary>
        public RUDPReplyResult Connect(
            IPAddress ipAddr,
            int port)
        {
            Log("APP Request: Connecting to {0}:{1}...INIT", ipAddr.ToString(), port);

            if (_rudpConnection != null)
            {
                var asyncResult = _rudpConnection.BeginConnect(ipAddr, port, null, null);
                Log("APP Request: Connecting to {0}:{1}...HANDSHAKING", ipAddr.ToString(), port);
                // Waiting on EndConnect right after BeginConnect, with no callback or state, makes
                // the handshake synchronous for the caller.
                var retVal = _rudpConnection.EndConnect(asyncResult);
                if (retVal == RUDPReplyResult.RUDPReply_Success)
                {
                    Log("APP Request: Connecting to {0}:{1}...DONE", ipAddr.ToString(), port);
                }
                else
                {
                    Log("APP Request: Connecting to {0}:{1}...FAIL", ipAddr.ToString(), port);
                }
                return retVal;
            }

            return RUDPReplyResult.RUDPReply_Uninitialized;
        }

        /// <summary>
        /// Returns the length reported by EndSend. The result stays Success whatever that length
        /// is, so a caller must compare it with size to see a short send.
        /// </summary>
        public int Send(byte[] buffer, int offset, int size, out RUDPReplyResult result)
        {
            var retLen = 0;
            result = RUDPReplyResult.RUDPReply_Success;

            if (_rudpConnection != null)
            {
                Log("\r\n");
                Log("APP Request: Sending len={0}...", size);
                var asyncResult = _rudpConnection.BeginSend(buffer, offset, size, null, null);
                retLen = _rudpConnection.EndSend(asyncResult);
                Log("APP Request: Sent len={0}...DONE", retLen);
            }
            else
            {
                result = RUDPReplyResult.RUDPReply_Uninitialized;
            }
            return retLen;
        }

        /// <summary>
        /// EndReceive returns an int when the receive timed out or its session ended, and a byte
        /// array when data arrived.
        /// Any other object leaves the result as Success with a null buffer.
        /// </summary>
        public byte[] Receive(out RUDPReplyResult result)
        {
            byte[] retBuf = null;
            result = RUDPReplyResult.RUDPReply_Success;

            if (_rudpConnection != null)
            {
                try
                {
                    Log("APP Request: Receive len=...INIT");
                    var asyncResult = _rudpConnection.BeginReceive(null, null);
                    var retObj = _rudpConnection.EndReceive(asyncResult);

                    // An int result means a timeout or an ended session, and the buffer stays null.
                    if (retObj is int)
                    {
                        // A timeout and an ended session both map to ReceiveTimeout, so the result
                        // alone does not tell them apart.
                        result = RUDPReplyResult.RUDPReply_ReceiveTimeout;
                    }
                    else if (retObj is byte[] arrByte)
                    {
                        retBuf = arrByte;
                    }
                    Log("APP Request: Received len={0}...DONE", retBuf == null ? 0 : retBuf.Length);
                }
                catch (Exception)
                {
                    // Any exception from BeginReceive or EndReceive is swallowed and reported as
                    // ReceiveFailed with a null buffer.
                    result = RUDPReplyResult.RUDPReply_ReceiveFailed;
                }
            }
            else
            {
                result = RUDPReplyResult.RUDPReply_Uninitialized;
            }

            return retBuf;
        }

        private int Receive(byte[] buffer, int offset, int size, out RUDPReplyResult result)
        {
            var retLen = 0;
            result = RUDPReplyResult.RUDPReply_Success;

            if (_rudpConnection != null)
            {
                try
                {
                    Log("APP Request: Receive len={0}...", size);
                    var asyncResult = _rudpConnection.BeginReceive(buffer, offset, size, null, null);
                    // The result is cast to int, so an EndReceive that returns a byte array throws
                    // InvalidCastException here, which the catch reports as ReceiveFailed.
                    retLen = (int)_rudpConnection.EndReceive(asyncResult);
                    Log("APP Request: Received len={0}...DONE", retLen);
                }
                catch (Exception)
                {
                    result = RUDPReplyResult.RUDPReply_ReceiveFailed;
                }
            }
            else
            {
                result = RUDPReplyResult.RUDPReply_Uninitialized;
            }

            return retLen;
        }

        /// <summary>
        /// Closing a socket that is already closed succeeds with no traffic, and a second Close
        /// during CLOSE_WAIT returns CloseInProgress; only the other states start a close through
        /// the connection.
        /// </summary>
        public RUDPReplyResult Close()
        {
            var retVal = RUDPReplyResult.RUDPReply_Uninitialized;

            Log("APP Request: Close the connection...INIT");
            if (_rudpConnection != null)
            {
                if (State == RUDPSockState.CLOSE)
                {
                    retVal = RUDPReplyResult.RUDPReply_Success;
                }
                else if (State == RUDPSockState.CLOSE_WAIT)
                {
                    retVal = RUDPReplyResult.RUDPReply_CloseInProgress;
                }
                else
                {
                    var asyncResult = _rudpConnection.BeginClose(null, null);
                    retVal = _rudpConnection.EndClose(asyncResult);
                }

                if (retVal == RUDPReplyResult.RUDPReply_Success)
                {
                    Log("APP Request: Close the connection...DONE");
                }
                else
                {
                    Log("APP Request: Connecting the connection...FAIL");
                }

                return retVal;
            }
            return RUDPReplyResult.RUDPReply_Uninitialized;
        }

        public RUDPReplyResult SetSocketOpt(RUDPConfigParams configParams)
        {
            if (_rudpConnection != null)
            {
                return _rudpConnection.SetRUDPSocketOpt(configParams);
            }
            return RUDPReplyResult.RUDPReply_Uninitialized;
        }

        private RUDPConfigParams GetSocketOpt() => _rudpConnection.ConfigParams;

        //IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // Only the flag is set. The connection is neither closed nor released here, so Close
            // must be called for that.
            if (!m_IsDisposed)
            {
                m_IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Format strings use composite formatting; with no ILog given, messages go to the shared
        /// trace logger at verbose level.
        /// </summary>
        private void Log(string format, params object[] message)
        {
            if (_logger != null)
            {
                _logger.UserOperation(format, message);
            }
            else
            {
                CommonUtil.TraceLogger.Instance.WriteVerbose(format, message);
            }
        }
    }
}
