/*
 * Checks the framing of the TCP pipe the library builds for an RNDIS device at 127.0.0.1. A
 * loopback listener on the radio TCP port plays the radio: it reads the length prefix and payload
 * the pipe writes, then feeds back a framed reply split over two writes. The second test walks
 * through the error codes for no listener at open, no data before the timeout, a peer that closed,
 * and a send after ClosePort. Both tests bind the fixed Constants.RadioTCPPort, so only one of
 * these listeners can exist at a time.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    public class TcpPipeTests
    {
        /// <summary>
        /// A single Read may return fewer bytes than asked, so the loop keeps reading until count
        /// bytes have arrived.
        /// </summary>
        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count; read += stream.Read(buffer, read, count - read))
            {
            }
            return buffer;
        }

        [Fact]
        public void FramedPacketsGoToTheRadioPortAndBack()
        {
            var peer = new TcpListener(IPAddress.Loopback, Constants.RadioTCPPort);
            peer.Start();
            // The cast also checks that the factory returns a TcpClientCommPipe for an RNDIS
            // device.
            var pipe = (TcpClientCommPipe)LibraryPipes.Create(ConnectionType.RNDIS);
            try
            {
                pipe.OpenPort(3000);
                using (var radio = peer.AcceptTcpClient())
                {
                    var stream = radio.GetStream();
                    // A 300-byte payload needs both length bytes, because 300 is 0x012C and so the
                    // prefix is {0x01, 0x2C}.
                    byte[] request = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                    pipe.SendData(request, 0, request.Length);

                    // A 2-byte big-endian length, then the payload.
                    Assert.Equal(new byte[] { 0x01, 0x2C }, Read(stream, 2));
                    Assert.Equal(request, Read(stream, 300));

                    // The reply arrives in pieces; the pipe gives back the whole packet.
                    stream.Write(new byte[] { 0x00, 0x05, 1, 2 }, 0, 4);
                    Thread.Sleep(50);
                    stream.Write(new byte[] { 3, 4, 5 }, 0, 3);
                    // ReceiveData waits for the whole announced length and returns only the
                    // payload, without the prefix.
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, pipe.ReceiveData(2000));
                }
            }
            finally
            {
                // In the finally block the pipe is closed before the listener stops, even when an
                // assertion has failed.
                pipe.ClosePort();
                peer.Stop();
            }
        }

        [Fact]
        public void UnreachableSilentAndClosedPeersGiveTheirErrors()
        {
            // No listener is on the radio port yet, so the connection is refused and reported as
            // TcpConnectionFailedUnknownHostError.
            var unreachable = LibraryPipes.Create(ConnectionType.RNDIS);
            var refused = Assert.Throws<CommonCommunicationException>(() => unreachable.OpenPort(3000));
            Assert.Equal((int)CommonCommunicationErrorCode.TcpConnectionFailedUnknownHostError, refused.ErrorCode);
            // The test relies on ClosePort being allowed after a failed open.
            unreachable.ClosePort();

            var peer = new TcpListener(IPAddress.Loopback, Constants.RadioTCPPort);
            peer.Start();
            var pipe = LibraryPipes.Create(ConnectionType.RNDIS);
            try
            {
                pipe.OpenPort(3000);
                using (var radio = peer.AcceptTcpClient())
                {
                    // The radio is connected but sends nothing; for this pipe the 200 ms timeout
                    // yields PortReadFailed, not the ReceiveTimeOut the UDP and MNIS pipes give.
                    var silent = Assert.Throws<CommonCommunicationException>(() => pipe.ReceiveData(200));
                    Assert.Equal((int)CommonCommunicationErrorCode.PortReadFailed, silent.ErrorCode);
                }

                // The radio has closed the connection.
                var closed = Assert.Throws<CommonCommunicationException>(() => pipe.ReceiveData(2000));
                Assert.Equal((int)CommonCommunicationErrorCode.SocketReadFailed, closed.ErrorCode);

                pipe.ClosePort();
                // After ClosePort the pipe refuses to send and throws NotOpen.
                var notOpen = Assert.Throws<CommonCommunicationException>(() => pipe.SendData(new byte[] { 1 }, 0, 1));
                Assert.Equal((int)CommonCommunicationErrorCode.NotOpen, notOpen.ErrorCode);
            }
            finally
            {
                // ClosePort may already have run inside the try block, so the test relies on a
                // second call being harmless.
                pipe.ClosePort();
                peer.Stop();
            }
        }
    }
}
