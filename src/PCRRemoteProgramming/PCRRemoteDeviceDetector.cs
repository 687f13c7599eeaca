/*
 * Runs a background loop that listens for UDP announcements and turns each into a
 * PCRRemoteDeviceProfile. It registers the sender's endpoint with LEDeviceManager and raises a
 * device attach or detach event. The loop wakes every half second so it can see _isStopping. Port
 * is read only when the loop opens its socket, so a later change takes effect only after a
 * restart.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.DeviceDiscovery;

namespace Pritatro.Common.Communication.PCRRemoteProgramming
{
    /// <summary>
    /// Hears the announcements of the link-establishment (LE) peers of remote repeaters on UDP
    /// (Port, 9996 unless set before Start), records where each peer answers with LEDeviceManager
    /// and reports the repeater. An announcement is 0x40, the peer ID (4 bytes, big-endian), a flags
    /// byte (bit 0 master, bit 1 file-based updates, bit 7 leaving) and the serial number (ASCII).
    /// </summary>
    public class PCRRemoteDeviceDetector : UDPDetectorBase
    {
        public static readonly string PCR_REMOTE_REPEATER_PID = "_PCR_Remote_Repeater";

        private const byte Announcement = 0x40;
        private const byte MasterFlag = 0x01;
        private const byte FileFlag = 0x02;
        private const byte LeavingFlag = 0x80;

        private static readonly PCRRemoteDeviceDetector instance = new PCRRemoteDeviceDetector();

        private PCRRemoteDeviceDetector()
        {
            _detectorType = DeviceDetectorType.PCRRemoteDeviceDetector;
            Port = 9996;
        }

        public static PCRRemoteDeviceDetector Instance()
        {
            return instance;
        }

        public int Port { get; set; }

        protected override void BackgroundThread()
        {
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Any, Port)))
            {
                // Receive throws a SocketException after 500 ms of silence, so the loop rechecks
                // _isStopping instead of blocking forever.
                client.Client.ReceiveTimeout = 500;
                while (!_isStopping)
                {
                    IPEndPoint from = null;
                    byte[] data;
                    try
                    {
                        data = client.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        // Timeouts and other socket errors are handled alike: the loop simply
                        // listens again.
                        continue;
                    }

                    // Six bytes is the shortest announcement: the marker, the four-byte peer ID
                    // and the flags byte, with an empty serial number.
                    if (data.Length >= 6 && data[0] == Announcement)
                    {
                        Announce(data, from);
                    }
                }
            }
        }

        private void Announce(byte[] data, IPEndPoint from)
        {
            // Big-endian decode: bytes 00 00 01 02 give peer ID 258.
            uint peerId = ((uint)data[1] << 24) | ((uint)data[2] << 16) | ((uint)data[3] << 8) | data[4];
            byte flags = data[5];
            PCRRemoteDeviceProfile profile = new PCRRemoteDeviceProfile
            {
                PID = PCR_REMOTE_REPEATER_PID,
                IPAddress = from.Address.ToString(),
                PeerId = peerId,
                Master = (flags & MasterFlag) != 0,
                Storage = (flags & FileFlag) != 0 ? RadioStorage.File : RadioStorage.NvmOnly,
                RadioSerialNumber = Encoding.ASCII.GetString(data, 6, data.Length - 6).TrimEnd('\0'),
                DeviceConnectionMode = UDPDeviceConnectionMode.Wired
            };
            // Stores the announcement's source address and port, so a later proxy connect request
            // goes to where the peer sent from; a repeated announcement overwrites the entry, even
            // one flagged as leaving.
            LEDeviceManager.Instance.RegisterPeer(peerId, from);
            DeviceChanged(new OriginalPnPMsg
            {
                radioProfile = profile,
                m_DeviceAction = (flags & LeavingFlag) != 0 ? DevPnPAction.DeviceDetached : DevPnPAction.DeviceAttached
            });
        }
    }
}
