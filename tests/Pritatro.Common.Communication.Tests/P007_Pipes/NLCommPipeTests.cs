using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P007_Pipes
{
    public class NLCommPipeTests
    {
        [Fact]
        public void XnlRequestOverTcpGetsTheRadiosReplyAndNoRadioFailsTheOpen()
        {
            var settings = StandInSettings.Parse(new[] { "xnlPort=" + Constants.RadioTCPPort });
            using (var radio = new XnlRadioPeer(settings))
            {
                // The handler sets the top bit of the first byte and copies the second, so the
                // request {0x00, 0x0E, 0x07} gives {0x80, 0x0E, 0x00, 0x2A}.
                radio.DataMessageHandler = request => new byte[] { (byte)(request[0] | 0x80), request[1], 0x00, 0x2A };
                radio.Start();
                using (var pipe = new NLCommPipe(LibraryPipes.Create(ConnectionType.RNDIS), Constants.NLOptions.XNL_TRANSPORT))
                {
                    pipe.OpenPort(5000);
                    Assert.True(pipe.IsOpen);
                    // RequestData sends all 3 bytes and waits up to 2000 ms for the answer.
                    byte[] reply = pipe.RequestData(new byte[] { 0x00, 0x0E, 0x07 }, 0, 3, 2000);
                    Assert.Equal(new byte[] { 0x80, 0x0E, 0x00, 0x2A }, reply);
                    pipe.ClosePort();
                    Assert.False(pipe.IsOpen);
                }
            }

            using (var pipe = new NLCommPipe(LibraryPipes.Create(ConnectionType.RNDIS), Constants.NLOptions.XNL_TRANSPORT))
            {
                var noRadio = Assert.Throws<CommonCommunicationException>(() => pipe.OpenPort(1000));
                Assert.Equal((int)CommonCommunicationErrorCode.NL_PIPE_OPEN_ERROR, noRadio.ErrorCode);
            }
        }
    }
}
