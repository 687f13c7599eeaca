// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's FxP port, where a radio on Wi-Fi takes XCMP and the feature-enable exchange in
    /// UDP datagrams, one message each (setting `fxpPort`, 0 = any free port; the bound port is
    /// written back to it). An FXP frame is answered by the feature side, any other datagram by
    /// the radio's XCMP side; the answer goes back to the sender.
    /// </summary>
    public class XcmpUdpService : IDisposable
    {
        private readonly UdpClient socket;
        private readonly Func<byte[], byte[]> answer;
        private readonly FxpFeatures features;

        public XcmpUdpService(StandInSettings settings, Func<byte[], byte[]> answer, FxpFeatures features)
        {
            this.answer = answer;
            this.features = features;
            socket = new UdpClient(new IPEndPoint(IPAddress.Parse(settings.Address), settings.GetInt("fxpPort", 0)));
            settings.Set("fxpPort", ((IPEndPoint)socket.Client.LocalEndPoint).Port);
            new Thread(Serve) { IsBackground = true, Name = "XCMP over UDP" }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = socket.Receive(ref from);
                    byte[] reply = FxpFeatures.IsFrame(request) ? features.Answer(request) : answer(request);
                    if (reply != null)
                    {
                        socket.Send(reply, reply.Length, from);
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
