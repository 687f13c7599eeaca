using System;
using System.Net;
using System.Net.Sockets;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// The datagram transport under a RUDP connection: a plain UDP socket by default, or any other
    /// carrier of datagrams the caller hands in.
    /// </summary>
    public interface IRawSocketWrapper
    {
        int SendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, EndPoint remoteEP);

        int ReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP);

        IAsyncResult BeginReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP,
            AsyncCallback callback, object state);

        int EndReceiveFrom(IAsyncResult asyncResult, ref EndPoint endPoint);

        void Shutdown();
    }
}
