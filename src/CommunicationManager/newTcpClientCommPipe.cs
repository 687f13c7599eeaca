/*
 * Static factory that constructs a TCP client pipe from an IP address, port and noDelay flag; both
 * pipe creators call it.
 */
using System.Net;

using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class newTcpClientCommPipe
    {
        public static TcpClientCommPipe newTCCommPipe(IPAddress ipAddress, int portNumber, bool noDelay)
        {
            return new TcpClientCommPipe(ipAddress, portNumber, noDelay);
        }
    }
}
