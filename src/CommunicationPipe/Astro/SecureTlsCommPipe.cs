/*
 * Adapts an ITlsHandler to ICommunicationPipe. Sends go straight to the security layer, while
 * receives land in a 64 KiB buffer owned by the pipe instance and have their length checked before
 * being returned. OpenPort and ClosePort connect and uninitialize the security layer, and a failed
 * open closes it before rethrowing. The request methods are a send followed by a receive, which
 * waits without limit unless a timeout is given. TryEstablishSecureConnection stands apart: it
 * runs a one-off PSK TLS handshake on a new handler over the same underlying pipe, then tears that
 * handler down and closes the pipe whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Pritatro.Common.Communication.TLS.TlsPskForAstro;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;
using CommonError = Pritatro.Common.CustomException;
using Org.BouncyCastle.Crypto.Tls;
namespace Pritatro.Common.Communication.CommunicationPipe.Astro
{
    public class SecureTlsCommPipe : ICommunicationPipe
    {
        public int ReceiveTimeout { get; set; }

        /// <summary>
        /// The open state comes from the pipe beneath the security layer, not from the TLS session
        /// itself.
        /// </summary>
        public bool IsOpen { get => _securityLayer.Pipe.IsOpen; set => throw new NotImplementedException(); }
        public int AvailableReadBytesCount => _securityLayer.Pipe.AvailableReadBytesCount;

        protected readonly ITlsHandler _securityLayer;
        /// <summary>
        /// This is the size of _rxBuffer, so the array-returning ReceiveData overloads return at
        /// most this many bytes; a larger count fails the length check.
        /// </summary>
        protected const int RX_BUF_LEN = 65536;

        /// <summary>
        /// Buffer used to transfer data 
        /// </summary>
        protected byte[] _rxBuffer = new byte[RX_BUF_LEN];

        public SecureTlsCommPipe(ITlsHandler securityLayer)
        {
            _securityLayer = securityLayer;
        }

        public void OpenPort(int timeout)
        {
            try
            {
                _securityLayer.Connect(timeout);
                TraceLogger.Instance.WriteInfo("Connection has been opened");
            }
            catch (Exception ex)
            {
                // ClosePort logs and swallows its own errors, so the connect exception is the one
                // rethrown, and the bare throw keeps its stack.
                ClosePort();
                TraceLogger.Instance.WriteError("Can not open connection. Exception message: {0}", ex.Message);
                throw;
            }
        }

        public void ClosePort()
        {
            try
            {
                _securityLayer.Uninitialize();
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Closed with exception: {0} ", ex.ToString());
            }
        }

        public byte[] RequestData(byte[] buffer, int start, int length, int timeout)
        {
            // The send is followed by a receive that waits at most the given timeout.
            SendData(buffer, start, length);
            return ReceiveData(timeout);
        }

        public byte[] RequestData(byte[] buffer, int start, int length)
        {
            SendData(buffer, start, length);
            var receivedData = ReceiveData();
            TraceLogger.Instance.WriteInfo("Received data with length {0}", receivedData.Length);
            return receivedData;
        }

        public virtual void SendData(byte[] buffer, int start, int length)
        {
            // Arguments are validated before anything reaches the security layer.
            HandleErrors.ValidateArrayStartLength<byte>(buffer, start, length);
            _securityLayer.SendData(buffer, start, length);
        }

        public virtual byte[] ReceiveData()
        {
            return ReceiveData(Timeout.Infinite);
        }

        public byte[] ReceiveData(int timeout)
        {
            int receivedLength = ReceiveData(_rxBuffer, 0, timeout);
            // Copies the first receivedLength bytes out of the shared buffer, so a later receive
            // that overwrites _rxBuffer does not change the returned array.
            return _rxBuffer.Take(receivedLength).ToArray();
        }

        public int ReceiveData(byte[] buffer, int start)
        {
            return ReceiveData(buffer, start, Timeout.Infinite);
        }


        public int ReceiveData(byte[] buffer, int start, int timeout)
        {
            var receivedLength = _securityLayer.ReceiveData(buffer, start, timeout);

            // A zero or negative count, or one larger than the destination array, is treated as a
            // device mismatch. For example, 70000 bytes reported against the 65536-byte _rxBuffer
            // throws.
            if (receivedLength <= 0 || receivedLength > buffer.Length)
            {
                var exception = new CommonCommunicationException(CommonCommunicationErrorCode.DEVICE_MISMATCH, "Security layer receive buffer had invalid length");
                TraceLogger.Instance.WriteError(exception.Message);
                throw exception;
            }

            TraceLogger.Instance.WriteInfo("Received data with length {0}", receivedLength);
            return receivedLength;
        }

        public int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength)
        {
            var receivedLength = _securityLayer.ReceiveData(buffer, start, timeout, expectedlength);
            // Besides the range checks, the count must equal expectedlength exactly: asking for 16
            // bytes and getting 12 throws, even though 12 bytes arrived.
            if (receivedLength <= 0 || receivedLength > buffer.Length || receivedLength != expectedlength)
            {
                var exception = new CommonCommunicationException(CommonCommunicationErrorCode.DEVICE_MISMATCH, "Security layer receive buffer had invalid length");
                TraceLogger.Instance.WriteError(exception.Message);
                throw exception;
            }
            TraceLogger.Instance.WriteInfo("Received data with length {0}", receivedLength);
            return receivedLength;
        }


        public byte[] PeekData(int length, int timeOut)
        {
            throw new NotImplementedException();
        }

        public Stream GetStream()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Establishes a secure connection with according handshake (TLS1.2)
        /// </summary>
        /// <param name="identityHint">The EPSK identity to use (must match a PSK in PSK credential db used by server)</param>
        /// <param name="psk">The preshared key to use (must match PSK in PSK credential db used by server)</param>
        public virtual bool TryEstablishSecureConnection(string identityHint, byte[] psk)
        {
            try
            {
                if (EstablishSecureConnection(identityHint, psk))
                {
                    TraceLogger.Instance.WriteInfo("Port has been opened for {0}", identityHint);
                    return true;
                }
                else
                {
                    TraceLogger.Instance.WriteInfo("Can not open port for {0}", identityHint);
                    return false;
                }
            }
            catch (Pritatro.Common.CustomException.CommonException ex) when (ex.ErrorCode==CommonError.CommonErrorCode.E_COMM_CONNECT_FAIL || ex.ErrorCode == CommonError.CommonErrorCode.E_COMM_RX_WAIT_TIMEOUT)
            {
                var exception = new InvalidOperationException("Cannot connect to the radio.");
                TraceLogger.Instance.WriteInfo(exception.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("SecureHttpsCommPipe - error opening the port during establishment of secure connection. Exception: {0}. Message {1}", "ex", ex.Message);
                return false;
            }
            finally
            {
                // ClosePort is called on the underlying pipe on every exit: success, false or
                // exception. A close error is only logged, so it cannot replace the result or the
                // exception in flight.
                try
                {
                    _securityLayer.Pipe.ClosePort();
                }
                catch (Exception ex)
                {
                    TraceLogger.Instance.WriteError("Can not close port. Exception message: {0}", ex.Message);
                }
            }
        }

        private bool EstablishSecureConnection(string identityHint, byte[] psk)
        {
            var identity = new BasicTlsPskIdentity(identityHint, psk);
            var TlsFactory = new TlsConnectClientFactory();

            // This temporary handler sits over the same pipe as _securityLayer and uses the given
            // PSK identity; _securityLayer itself is not connected here.
            ITlsHandler ordinaryTlsHandler = new TlsHandler(_securityLayer.Pipe, identity, TlsFactory);

            try
            {
                // The handshake waits with no time limit of its own.
                ordinaryTlsHandler.Connect(Timeout.Infinite);
                TraceLogger.Instance.WriteInfo("Port has been opened for {0}", identityHint);
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("SecureHttpsCommPipe - error during estabilishing secure connection. Exception: {0}. Message {1}", "ex", ex.Message);
                throw;
            }
            finally
            {
                // Runs after both success and failure, so the temporary handler never outlives
                // this call; the caller's finally then closes the underlying pipe.
                ordinaryTlsHandler.Uninitialize();
            }

            // Reached only when Connect did not throw, so this method either returns true or
            // throws.
            return true;
        }
    }
}
