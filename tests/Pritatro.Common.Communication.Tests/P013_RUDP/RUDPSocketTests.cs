/*
 * Tests the RUDP layer at three levels: a socket talking to the StandInRadio's RUDP endpoint, flow
 * control and the open state fed hand-built packets, and the timer controller. Sockets are
 * configured with SetSocketOpt and SetOpenTimeout before Connect, and receive waits are bounded
 * with SetReceiveTimeout. Two tests check that fragments are reassembled in order when their
 * sequence numbers wrap from 65535 to 0. Others cover a peer that restarts without the session,
 * timers restarted after a stop, and a peer that never answers.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Pritatro.Common.Communication.RUDP;
using Pritatro.Common.Communication.RUDP.States;
using RadioStandIn;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P013_RUDP
{
    /// <summary>
    /// The RUDP socket driven the way the RUDP pipe drives it, against the radio stand-in's RUDP side.
    /// </summary>
    public class RUDPSocketTests
    {
        [Fact]
        public void ConnectSendReceiveAndCloseWithTheRadio()
        {
            using (var radio = new StandInRadio(StandInSettings.Parse(new string[0])))
            {
                radio.Start();
                var socket = new RUDPSocket();
                // The socket options and the open timeout are set before Connect, which is bounded
                // by the 5000 ms open timeout.
                Assert.Equal(RUDPReplyResult.RUDP_REPLY_OK, socket.SetSocketOpt(new RUDPConfigParams()));
                socket.SetOpenTimeout(5000);

                Assert.Equal(RUDPReplyResult.RUDP_REPLY_OK, socket.Connect(IPAddress.Loopback, radio.Rudp.Port));
                Assert.Equal(RUDPSockState.SOCKSTATE_CONNECTED, socket.State);

                // Longer than one segment of the default 256-byte fragment size: sent in two.
                byte[] message = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                RUDPReplyResult result;
                // Send returns the number of bytes it accepted, all 300 here, and reports its
                // status through the out parameter.
                Assert.Equal(message.Length, socket.Send(message, 0, message.Length, out result));
                Assert.Equal(RUDPReplyResult.RUDP_REPLY_OK, result);

                socket.SetReceiveTimeout(5000);
                // The test expects the radio to send back the same 300 bytes, reassembled into one
                // message.
                Assert.Equal(message, socket.Receive(out result));
                Assert.Equal(RUDPReplyResult.RUDP_REPLY_OK, result);

                // Nothing more comes: the receive times out.
                socket.SetReceiveTimeout(300);
                Assert.Null(socket.Receive(out result));
                Assert.Equal(RUDPReplyResult.RUDPReply_ReceiveTimeout, result);

                Assert.Equal(RUDPReplyResult.RUDP_REPLY_OK, socket.Close());
                // A successful Close leaves the socket in CLOSE.
                Assert.Equal(RUDPSockState.CLOSE, socket.State);
            }
        }

        [Fact]
        public void AMessageFragmentedAcrossTheSequenceWrapIsWhole()
        {
            using (var timers = new RUDPTimerController())
            {
                // Flow control is built on a connection around a fresh, unconnected socket.
                // Packets are pushed in directly, so no network is involved.
                var flow = new RUDPFlowControl(new RUDPConnection(new RUDPSocket()), new RUDPConfigParams(), timers);
                var packets = new[] { new RUDPPacket(false), new RUDPPacket(false) };
                packets[0].Header.SequenceNumber = 0;
                packets[0].PayloadData.Data = new byte[] { 2 };
                // 65535 carries FRG (more fragments follow) and 0 does not, so 0 is the last
                // fragment. As a ushort, 65535 + 1 wraps to 0.
                packets[1].Header.SequenceNumber = 65535;
                packets[1].Header.FRG = true;
                packets[1].PayloadData.Data = new byte[] { 1 };
                // Sequence 0 is added first, so reassembly has to order the fragments across the
                // wrap, not by arrival.
                flow.AddIncomingPacket(packets[0]);
                flow.AddIncomingPacket(packets[1]);

                // The fragment before the wrap and the end after it make one message.
                RUDPUserDataPacket message = flow.CheckForIntegratedIncomingPacket();
                Assert.True(message.IsIntegratedPacket);
                byte[] data = new byte[8];
                // Serialze writes the 2 payload bytes into the 8-byte buffer and returns that
                // count. The byte from 65535 comes before the byte from 0.
                Assert.Equal(2, message.Serialze(data, 0, data.Length));
                Assert.Equal(new byte[] { 1, 2 }, data.Take(2));
            }
        }

        [Fact]
        public void AReceiveWaitingWhenTheRadioResetsTheSessionFails()
        {
            // The socket is created outside both radios so that it outlives the first one.
            var socket = new RUDPSocket();
            socket.SetSocketOpt(new RUDPConfigParams());
            socket.SetOpenTimeout(5000);
            int port;
            using (var radio = new StandInRadio(StandInSettings.Parse(new string[0])))
            {
                radio.Start();
                port = radio.Rudp.Port;
                // The first radio is disposed right after the connect, which drops its side of the
                // session while the socket still counts as connected.
                Assert.Equal(RUDPReplyResult.RUDP_REPLY_OK, socket.Connect(IPAddress.Loopback, port));
            }

            // The radio came back without the session: it resets the next segment.
            using (var radio = new StandInRadio(StandInSettings.Parse(new[] { "rudpPort=" + port })))
            {
                radio.Start();
                RUDPReplyResult result;
                // The send result is not checked. Only the receive that follows must fail,
                // returning null with a status other than OK.
                socket.Send(new byte[] { 1 }, 0, 1, out result);
                socket.SetReceiveTimeout(5000);
                Assert.Null(socket.Receive(out result));
                Assert.NotEqual(RUDPReplyResult.RUDP_REPLY_OK, result);
            }
        }

        [Fact]
        public void AMessageWhoseFirstFragmentIsLostIsWholeOnceItIsSentAgain()
        {
            // With 65533 as the last received sequence, the next expected number is 65534,
            // followed by 65535 and then 0 after the wrap.
            var connection = new RUDPConnection(new RUDPSocket()) { LAST_RCVD_SEQN = 65533, ReceiveTimeout = 1000 };
            IRUDPState open = RUDPOpenState.Instance();
            System.Func<ushort, bool, byte, RUDPPacket> fragment = (sequence, more, data) =>
            {
                var packet = new RUDPPacket(false);
                packet.Header.ACK = true;
                packet.Header.FRG = more;
                packet.Header.SequenceNumber = sequence;
                packet.PayloadData.Data = new[] { data };
                return packet;
            };

            // 65534 is lost; 65535 and the end after the wrap come first, then all three again.
            open.Receive(connection, fragment(65535, true, 2));
            open.Receive(connection, fragment(0, false, 3));
            open.Receive(connection, fragment(65534, true, 1));
            open.Receive(connection, fragment(65535, true, 2));
            open.Receive(connection, fragment(0, false, 3));

            // BeginReceive with no callback or state, and EndReceive waits for the result. The
            // connection's 1000 ms ReceiveTimeout bounds that wait.
            Assert.Equal(new byte[] { 1, 2, 3 }, connection.EndReceive(connection.BeginReceive(null, null)));
        }

        [Fact]
        public void TheTimersTickAgainWhenStartedAfterAStop()
        {
            using (var ticked = new System.Threading.ManualResetEventSlim())
            using (var timers = new RUDPTimerController())
            {
                // The callback only sets the event, so a tick is seen as the event becoming set.
                var timer = new RUDPHighAccurateTimer("retransmission", 0, state => ticked.Set());
                timers.RegisterTimer(timer);
                timers.Start();
                // Stop right after Start, and the 300 ms sleep lets any stopped timer thread wind
                // down before the restart.
                timers.Stop();
                System.Threading.Thread.Sleep(300);

                // The timer is started again before the controller, and a tick is expected within
                // 2 seconds.
                timer.Start();
                timers.Start();
                Assert.True(ticked.Wait(2000));
            }
        }

        [Fact]
        public void ConnectToAPeerThatNeverAnswersFailsAtTheOpenTimeout()
        {
            // A UDP socket bound to an ephemeral loopback port receives the connect request but
            // never replies.
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // One retry spaced 1000 ms apart, with an open timeout of 300 ms. Failing in under
                // 1000 ms shows the open timeout, not the retry spacing, ends the connect.
                var config = new RUDPConfigParams { TimeBetweenRetries = 1000, MaxNumberofRetries = 1 };
                var socket = new RUDPSocket();
                socket.SetSocketOpt(config);
                socket.SetOpenTimeout(300);

                var watch = Stopwatch.StartNew();
                Assert.Equal(RUDPReplyResult.RUDPReply_ConnectFail,
                    socket.Connect(IPAddress.Loopback, ((IPEndPoint)silent.Client.LocalEndPoint).Port));
                Assert.True(watch.ElapsedMilliseconds < 1000, "waited " + watch.ElapsedMilliseconds + " ms");
            }
        }
    }
}
