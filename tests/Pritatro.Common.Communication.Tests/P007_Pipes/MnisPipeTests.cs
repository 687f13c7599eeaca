/*
 * Puts a fake MNIS gateway, a loopback TCP listener on a free port, between the switch-over pipe
 * the library builds and the radio. The listener's port reaches the pipe through LibraryPipes and
 * the application module's MNIS configuration. The pipe therefore connects to the gateway and not
 * to the radio's own address. The test checks the frame the pipe writes, the answer coming back,
 * the receive timeout and a late answer, then checks that opening fails once the gateway has
 * stopped.
 */
using System;
using System.Net;
using System.Net.Sockets;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    public class MnisPipeTests
    {
        [Fact]
        public void SwitchOverPipeTalksToTheRadioThroughTheMnisGatewayAndFailsWithoutIt()
        {
            // Port 0 lets the system choose a free port, and the next lines read it back so the
            // pipe can be pointed at it.
            var gateway = new TcpListener(IPAddress.Loopback, 0);
            gateway.Start();
            int gatewayPort = ((IPEndPoint)gateway.LocalEndpoint).Port;
            try
            {
                var pipe = LibraryPipes.Create(ConnectionType.OTAP, operation: RadioOperation.CommochipRadioOperationSwitchOver, mnisPort: gatewayPort);
                Assert.IsAssignableFrom<ISwitchOverPipe>(pipe);
                // The listener is already started, so the connect made here waits in its backlog
                // and the accept below takes it without blocking.
                pipe.OpenPort(2000);
                using (var link = gateway.AcceptTcpClient())
                {
                    var stream = link.GetStream();
                    // Start 1 and length 2 send only bytes 7 and 8, so the leading 0 must not
                    // appear in the frame.
                    pipe.SendData(new byte[] { 0, 7, 8 }, 1, 2);

                    // Length 8, the radio at 127.0.0.1 on the switch-over port, the data.
                    var frame = new byte[10];
                    // A single Read may return fewer bytes than asked, so the loop keeps reading
                    // until all 10 bytes are in.
                    for (int read = 0; read < frame.Length; read += stream.Read(frame, read, frame.Length - read))
                    {
                    }
                    int port = Constants.RadioOtapSwitchOverPort;
                    // Worked frame: length 8 covers 4 address bytes, 2 port bytes and 2 data
                    // bytes, and the port is written high byte first.
                    Assert.Equal(new byte[] { 0, 8, 127, 0, 0, 1, (byte)(port >> 8), (byte)port, 7, 8 }, frame);

                    // The radio's answer comes back through the gateway in the same form.
                    frame[8] = 0x55;
                    stream.Write(frame, 0, frame.Length);
                    Assert.Equal(new byte[] { 0x55, 8 }, pipe.ReceiveData(2000));

                    // No frame is written within 200 ms, so the receive must throw with
                    // ReceiveTimeOut.
                    var silence = Assert.Throws<CommonCommunicationException>(() => pipe.ReceiveData(200));
                    Assert.Equal((int)CommonCommunicationErrorCode.ReceiveTimeOut, silence.ErrorCode);
                    // An answer arriving after a receive timed out is the next receive's.
                    stream.Write(frame, 0, frame.Length);
                    // The frame written after the timeout is not lost; the next receive returns
                    // it.
                    Assert.Equal(new byte[] { 0x55, 8 }, pipe.ReceiveData(2000));
                    pipe.ClosePort();
                }
            }
            finally
            {
                // Stopping the listener here is what makes the later open at the same port fail
                // with OpenFailed.
                gateway.Stop();
            }

            var noGateway = LibraryPipes.Create(ConnectionType.OTAP, operation: RadioOperation.CommochipRadioOperationSwitchOver, mnisPort: gatewayPort);
            var refused = Assert.Throws<CommonCommunicationException>(() => noGateway.OpenPort(2000));
            Assert.Equal((int)CommonCommunicationErrorCode.OpenFailed, refused.ErrorCode);
        }
    }
}
