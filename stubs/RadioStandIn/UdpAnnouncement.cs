// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The announcement a wired PBB device or LTE repeater sends while it is up: a 10-byte UDP
    /// datagram holding its password identifier (padded with spaces), repeated to the address and
    /// port the detectors listen on. Settings: announcePort (9998), passwordId, announceInterval (ms).
    /// </summary>
    public class UdpAnnouncement : IDisposable
    {
        public const int Length = 10;

        private readonly object sendLock = new object();
        private readonly UdpClient client = new UdpClient(AddressFamily.InterNetwork);
        private readonly IPEndPoint target;
        private readonly byte[] datagram;
        private readonly Timer timer;
        private bool stopped;

        public UdpAnnouncement(StandInSettings settings)
        {
            target = new IPEndPoint(IPAddress.Parse(settings.Address), settings.GetInt("announcePort", 9998));
            PasswordId = settings.Get("passwordId", "STANDIN-01");
            datagram = Encoding.UTF8.GetBytes(PasswordId.PadRight(Length).Substring(0, Length));
            int interval = settings.GetInt("announceInterval", 1000);
            timer = new Timer(state => Send(), null, 0, interval);
        }

        public string PasswordId { get; private set; }

        private void Send()
        {
            lock (sendLock)
            {
                if (stopped)
                {
                    return;
                }
                try
                {
                    client.Send(datagram, datagram.Length, target);
                }
                catch (SocketException)
                {
                    // Nothing listens yet; the next announcement tries again.
                }
            }
        }

        /// <summary>
        /// Stops announcing; no announcement is sent after this returns.
        /// </summary>
        public void Dispose()
        {
            lock (sendLock)
            {
                stopped = true;
                timer.Dispose();
                client.Close();
            }
        }
    }
}
