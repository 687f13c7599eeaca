using System.Net;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// A client reliable-UDP socket as the RUDP pipe uses it: set the options, connect, send,
    /// receive and close, each call blocking until its result is known.
    /// </summary>
    public interface IRUDPSocket
    {
        RUDPSockState State { get; }

        RUDPReplyResult SetSocketOpt(RUDPConfigParams configParams);

        void SetOpenTimeout(int timeoutMs);

        void SetReceiveTimeout(int timeoutMs);

        RUDPReplyResult Connect(IPAddress ipAddr, int port);

        int Send(byte[] buffer, int offset, int size, out RUDPReplyResult result);

        byte[] Receive(out RUDPReplyResult result);

        RUDPReplyResult Close();
    }
}
