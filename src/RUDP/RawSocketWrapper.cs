/*
 * Wraps one IPv4 UDP datagram socket behind IRawSocketWrapper. The socket is configured once in
 * the constructor, which throws a CommonCommunicationException if setup fails. Each send and
 * receive method catches any socket exception, logs it and returns a sentinel value instead of
 * throwing. Shutdown releases the socket; any later send or receive call then falls into its catch
 * block and returns that method's sentinel.
 */
using System;

using System.Net;
using System.Net.Sockets;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP
{
    internal class RawSocketWrapper : IRawSocketWrapper
    {
        /// <summary>
        /// Owned by this wrapper and set to null by Shutdown.
        /// </summary>
        private Socket _socket;

        public RawSocketWrapper()
        {
            try
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Sets the IP don't-fragment flag, so datagrams larger than the path MTU are
                // dropped instead of being split.
                _socket.DontFragment = true;
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, RUDPConstants.RUDP_RECV_BUFF_SIZE);
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, RUDPConstants.RUDP_SEND_BUFF_SIZE);
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteVerbose("RUDP Creation Failed: {0}", ex.Message);
                _socket.Close();
                // The caller receives only the error code; the underlying exception message goes
                // to the verbose log.
                throw new CommonCommunicationException(CommonCommunicationErrorCode.RUDP_SOCKET_CREATION_FAILED);
            }
        }

        public int SendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, EndPoint remoteEP)
        {
            // Stays -1 if SendTo throws, so callers must test for a negative count instead of
            // catching exceptions.
            int nBytes = -1;
            try
            {
                nBytes = _socket.SendTo(buffer, offset, size, socketFlags, remoteEP);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("RUDP Tx Error: " + e.Message);
            }
            return nBytes;
        }

        #region IRawSocketWrapper Members

        public int ReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP)
        {
            int nBytes = -1;
            try
            {
                // Blocks until a datagram arrives and overwrites remoteEP with the sender's
                // address.
                nBytes = _socket.ReceiveFrom(buffer, offset, size, socketFlags, ref remoteEP);
                TraceLogger.Instance.WriteVerbose("RUDP Rx: Len={0}", nBytes);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("RUDP Rx Error: " + e.Message);
            }
            return nBytes;
        }

        public IAsyncResult BeginReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP, 
            AsyncCallback callback, object state)
        {
            // Stays null if the receive could not be started.
            IAsyncResult rtnValue = null;
            try
            {
                rtnValue = _socket.BeginReceiveFrom(buffer, offset, size, socketFlags, ref remoteEP, callback, state);
                TraceLogger.Instance.WriteVerbose("RUDP Async Rx: Start...");
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("RUDP Async Start Rx Error: " + e.Message);
            }
            return rtnValue;
        }

        public int EndReceiveFrom(IAsyncResult asyncResult, ref EndPoint endPoint)
        {
            // Failure yields 0 here, not -1 as in ReceiveFrom, so an error looks the same as an
            // empty datagram.
            int nBytes = 0;
            try
            {
                nBytes = _socket.EndReceiveFrom(asyncResult, ref endPoint);
                TraceLogger.Instance.WriteVerbose("RUDP Async End Rx: len = {0}", nBytes);
            }
            catch (Exception e)
            {
                TraceLogger.Instance.WriteError("RUDP Async End Rx Error: " + e.Message);
            }
            return nBytes;
        }

        public void Shutdown()
        {
            // The null check makes a repeated Shutdown call do nothing.
            if (_socket != null)
            {
                _socket.Close();
                _socket.Dispose();
                _socket = null;
            }
        }

        #endregion
    }
}
