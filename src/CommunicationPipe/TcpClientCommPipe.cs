/*
 * Connects as a TCP client to an address and port fixed at construction, and publishes the
 * connection through the Client and Stream members inherited from TcpCommPipe. OpenPort must run
 * before any reads, and it refuses to run while Client or Stream is already set. ResetDataBuffer
 * works on that open connection: it sets the read timeout and throws away bytes that are waiting
 * unread. The static constructor runs the caller authorization check before the type is first
 * used.
 */
using System;
using System.Net;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;
using CommonCommunicationError;
using GeneralError;
using VerifyUtility;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    public class TcpClientCommPipe : TcpCommPipe
    {
        #region internal method
        private readonly System.Net.IPAddress m_IPAddress;
        private readonly int m_PortNumber;
        private readonly bool m_NoDelay;
        private const int TCP_MAXRT = 5; //TCP max retransmission time
        /// <summary>
        /// 6 is the standard TCP protocol number, used here as the socket option level for
        /// TCP_MAXRT.
        /// </summary>
        private const int IPPROTO_TCP = 6;

        static TcpClientCommPipe()
        {
            AssemblyValidator.IsCallerAuthorized();
        }

        public TcpClientCommPipe(IPAddress ipAddress, int portNumber, int receiveTimeout, bool noDelay)
        {
            // Accepts ports 0 to 65535 inclusive, so 65536 or -1 throws before any field is set.
            if(portNumber < 0 || portNumber > 65535)
                throw new GeneralException(GeneralErrorCode.InvalidParameterValue);

            this.m_IPAddress = ipAddress;
            this.m_PortNumber = portNumber;
            this.m_NoDelay = noDelay;
            this.ReceiveTimeout = receiveTimeout;
        }

        /// <summary>
        /// Uses Constants.DefaultReceiveTimeout for reads, and noDelay defaults to false, which
        /// leaves Nagle's algorithm on.
        /// </summary>
        public TcpClientCommPipe(IPAddress ipAddress, int portNumber, bool noDelay = false) : this(ipAddress, portNumber, Constants.DefaultReceiveTimeout, noDelay)
        {
        }

        /// <summary>
        /// Drops what the radio sent that has not been read, and waits up to readTimeout (ms) for
        /// each read from now on.
        /// </summary>
        public void ResetDataBuffer(int readTimeout)
        {
            ReceiveTimeout = readTimeout;
            // Before OpenPort there is no stream, so only ReceiveTimeout is recorded.
            if (Stream == null)
            {
                return;
            }
            Stream.ReadTimeout = readTimeout;
            byte[] discarded = new byte[1024];
            // Reads at most the lesser of 1024 and the bytes available, so each Read has data
            // ready; for example, 2500 pending bytes are drained as 1024, 1024 and 452.
            while (Client.Available > 0)
            {
                Stream.Read(discarded, 0, Math.Min(discarded.Length, Client.Available));
            }
        }

        public override void OpenPort(int timeout)
        {
            TraceLogger.Instance.WriteVerbose("TCP OpenPort: " + m_IPAddress?.ToString() + ":" + m_PortNumber);

            if (this.Client != null || null != Stream)
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationErrorCode.PipeAlreadyOpen);
            Client = new System.Net.Sockets.TcpClient();
            Client.NoDelay = m_NoDelay;

#region Using Async API
            // A timeout of zero or less is replaced by 15000 ms.
            if (timeout <= 0)
            {
                timeout = 15000; // 15s is the timeout to connect to the peer
            }
            // The timeout CommonCommunicationException thrown in this block is not caught by the
            // catches below, so it reaches the caller unchanged.
            try
            {
                System.IAsyncResult connResult = Client.BeginConnect(m_IPAddress, this.m_PortNumber, null, null);
                // Waits in 5000 ms slices, so the wait rounds up to a multiple of 5 s: with 12000
                // the loop waits 5 s (7000 left), then 5 s (2000 left), then 5 s (-3000), and
                // throws after 15 s.
                while (timeout > 0)
                {
                    if (connResult.AsyncWaitHandle.WaitOne(5000))
                    {
                        // EndConnect raises any connection failure as a SocketException, which is
                        // mapped below.
                        Client.EndConnect(connResult);
                        break;
                    }

                    timeout -= 5000;
                    if (timeout <= 0)
                    {
                        throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationErrorCode.TcpConnectionTimeoutedError);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("The connection is timeouted, try one more time...");
                    }
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // Every socket failure, such as a refused or unreachable host, is reported with
                // the same unknown-host code, and the original exception is kept as the inner
                // exception.
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationErrorCode.TcpConnectionFailedUnknownHostError, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationErrorCode.TcpConnectionFailedUnknownHostError, ex);
            }
#endregion

            int maxRetryTimes = 90;
            // A failure here is only logged, and the connection is still used.
            if (!WinAPIWrapper.SetSockOpt(Client.Client.Handle, IPPROTO_TCP, TCP_MAXRT, ref maxRetryTimes))
            {
                TraceLogger.Instance.WriteError("Set TCP_MAXRT failed.");
            }

            Stream = Client.GetStream();

            // IsOpen is set last, once the stream exists.
            IsOpen = true;
        }
#endregion
    }
}
