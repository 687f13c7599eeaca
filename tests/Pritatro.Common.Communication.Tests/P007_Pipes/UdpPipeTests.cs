/*
 * Binds a UdpClient to the radio FXP port on loopback to play the radio for the pipe built for a
 * WIFI device. A second socket on a free port plays an intruder. The test checks that the chosen
 * slice goes out as one datagram, that a datagram from any endpoint other than the radio's is
 * skipped, and that silence ends in ReceiveTimeOut.
 */
using System.Net;
using System.Net.Sockets;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    public class UdpPipeTests
    {
        [Fact]
        public void OnlyTheRadiosDatagramsAreTakenAndSilenceTimesOut()
        {
            using (var radio = new UdpClient(new IPEndPoint(IPAddress.Loopback, Constants.RadioFxpPort)))
            using (var intruder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // This bounds the Receive below to 2 s, so a datagram that never comes fails the
                // test instead of hanging it.
                radio.Client.ReceiveTimeout = 2000;
                var pipe = LibraryPipes.Create(ConnectionType.WIFI);
                try
                {
                    pipe.OpenPort(1000);
                    // Start 1 and length 3 send {1, 2, 3} and leave out the leading 9.
                    pipe.SendData(new byte[] { 9, 1, 2, 3 }, 1, 3);
                    // Receive fills this with the pipe's local endpoint, which both sockets then
                    // use as their target.
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(new byte[] { 1, 2, 3 }, radio.Receive(ref from));

                    // The intruder's datagram is sent first, so returning {4, 5} shows the pipe
                    // passed over it.
                    intruder.Send(new byte[] { 6, 6 }, 2, from);
                    radio.Send(new byte[] { 4, 5 }, 2, from);
                    Assert.Equal(new byte[] { 4, 5 }, pipe.ReceiveData(2000));

                    var silence = Assert.Throws<CommonCommunicationException>(() => pipe.ReceiveData(200));
                    Assert.Equal((int)CommonCommunicationErrorCode.ReceiveTimeOut, silence.ErrorCode);
                }
                finally
                {
                    pipe.ClosePort();
                }
            }
        }
    }
}
