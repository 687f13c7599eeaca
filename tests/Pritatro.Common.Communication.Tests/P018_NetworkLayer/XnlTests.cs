using System.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.CommunicationPipe;
using Pritatro.Common.Communication.Tests.P007_Pipes;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P018_NetworkLayer
{
    public class XnlTests
    {
        [Fact]
        public void XnlConnectsAuthenticatesAndGetsTheReplyToADataMessage()
        {
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "xnlPort=" + Constants.RadioTCPPort })))
            {
                radio.Start();
                var xnl = new Xnl();
                xnl.Connect(LibraryPipes.Create(ConnectionType.RNDIS));

                // A version request (software version); the radio's XCMP side answers it.
                byte[] request = { 0x00, 0x0F, 0x0B };
                // The returned id is what ReceiveDataMessage matches the incoming reply against.
                ushort id = xnl.SendDataMessage(request, request.Length);
                byte[] reply = xnl.ReceiveDataMessage(2000, id);
                xnl.Disconnect();

                // The reply's first two bytes repeat the request's 0x00 0x0F with the top bit of
                // the first byte set.
                Assert.Equal(new byte[] { 0x80, 0x0F, 0x00 }, reply.Take(3));
                Assert.False(xnl.IsDualBoard());
            }
        }

        [Fact]
        public void UnansweredMessageTimesOutAndADisconnectedXnlRefusesToSend()
        {
            var settings = StandInSettings.Parse(new[] { "xnlPort=" + Constants.RadioTCPPort });
            using (var peer = new XnlRadioPeer(settings))
            {
                // Returning null from the handler leaves every data message unanswered.
                peer.DataMessageHandler = request => null;
                peer.Start();
                var xnl = new Xnl();
                xnl.Connect(LibraryPipes.Create(ConnectionType.RNDIS));

                // The radio acks the message, so the send succeeds, but no reply comes.
                ushort id = xnl.SendDataMessage(new byte[] { 0x00, 0x0E }, 2);
                // The short timeout of 100 keeps the test fast; the exception carries its error
                // code as an int, hence the cast on the expected value.
                var timeout = Assert.Throws<CommonCommunicationException>(() => xnl.ReceiveDataMessage(100, id));
                Assert.Equal((int)CommonCommunicationErrorCode.CommunicationXnlReceiveMessageTimeout, timeout.ErrorCode);

                xnl.Disconnect();
                // After Disconnect the same object still exists, but a send now fails with
                // XnlNotConnected.
                var refused = Assert.Throws<CommonCommunicationException>(() => xnl.SendDataMessage(new byte[] { 0x00, 0x0E }, 2));
                Assert.Equal((int)CommonCommunicationErrorCode.XnlNotConnected, refused.ErrorCode);
            }
        }
    }
}
