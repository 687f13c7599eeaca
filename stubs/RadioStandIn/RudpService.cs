// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's side of reliable UDP, on a UDP port of the stand-in's address (setting "rudpPort",
    /// 0 = a free port, see Port). It answers a SYN with a SYN-ACK carrying its own SYN section and
    /// session parameters, opens the session on the ACK of that, acknowledges every data segment and
    /// sends it back as its reply, re-acknowledges a repeated segment, acknowledges a NUL, and answers
    /// a RST with a RST-ACK that ends the session.
    /// Segment: flags (SYN 0x80, ACK 0x40, EAK 0x20, RST 0x10, NUL 0x08, FRG 0x04, version in the low
    /// two bits), header length in 2-byte units, sequence number and acknowledgement number in network
    /// order, then the payload. A SYN carries MUACK, MSS (both 2 bytes), a byte whose top bit asks for
    /// sequenced delivery and a reserved byte; the session parameters are six bytes: retries, time
    /// between retries, retry curve, longest time between retries, inactivity and close-wait timeouts
    /// (times in seconds).
    /// </summary>
    public class RudpService : IDisposable
    {
        private const byte SYN = 0x80, ACK = 0x40, EAK = 0x20, RST = 0x10, NUL = 0x08, FRG = 0x04;
        private const int HeaderLength = 6;

        private readonly UdpClient udp;
        private readonly Thread thread;
        private readonly Random random = new Random();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        /// <summary>
        /// The radio's session parameters: 3 retries, 3 s between them, curve 1, at most 40 s between
        /// retries, 25 s inactivity and 1 s close-wait.
        /// </summary>
        private static readonly byte[] SessionParameters = { 3, 3, 1, 40, 25, 1 };

        public RudpService(StandInSettings settings)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(settings.Address), settings.GetInt("rudpPort", 0)));
            thread = new Thread(Run) { IsBackground = true, Name = "stand-in RUDP" };
            thread.Start();
        }

        /// <summary>
        /// The UDP port the radio's RUDP side answers on.
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)udp.Client.LocalEndPoint).Port; }
        }

        public void Dispose()
        {
            udp.Close();
        }

        private void Run()
        {
            while (true)
            {
                IPEndPoint peer = null;
                byte[] segment;
                try
                {
                    segment = udp.Receive(ref peer);
                }
                catch (SocketException)
                {
                    // The client's socket closed first (port unreachable); go on listening.
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                if (segment.Length >= HeaderLength)
                {
                    lock (sessions)
                    {
                        Handle(peer, segment);
                    }
                }
            }
        }

        private void Handle(IPEndPoint peer, byte[] segment)
        {
            byte flags = segment[0];
            ushort seq = (ushort)((segment[2] << 8) | segment[3]);
            ushort ack = (ushort)((segment[4] << 8) | segment[5]);
            string key = peer.ToString();
            Session session;
            sessions.TryGetValue(key, out session);

            if ((flags & SYN) != 0)
            {
                // A new SYN opens a new session; a repeated one gets the same SYN-ACK again.
                if (session == null || session.PeerInitialSequence != seq)
                {
                    session = new Session
                    {
                        PeerInitialSequence = seq,
                        LastReceived = seq,
                        // Started low, so an exchange in a test stays clear of the 16-bit wrap.
                        InitialSequence = (ushort)random.Next(1, 0x8000)
                    };
                    session.NextSequence = (ushort)(session.InitialSequence + 1);
                    sessions[key] = session;
                }
                // MUACK 1 (one segment in flight), MSS 256, sequenced delivery as the client asked.
                byte[] payload = { 0, 1, 1, 0, (byte)(segment.Length > 10 ? segment[10] & 0x80 : 0), 0, 0, 0, 0, 0, 0, 0 };
                Array.Copy(SessionParameters, 0, payload, 6, 6);
                Send(peer, SYN | ACK, session.InitialSequence, seq, payload);
                return;
            }

            if (session == null)
            {
                // Nothing open with this peer: refuse with a reset.
                if ((flags & RST) == 0)
                {
                    Send(peer, RST | ACK, 0, seq, null);
                }
                return;
            }

            if ((flags & RST) != 0)
            {
                sessions.Remove(key);
                Send(peer, RST | ACK, session.NextSequence, seq, null);
                return;
            }

            if ((flags & ACK) == 0)
            {
                return;
            }

            if (!session.Open)
            {
                // The ACK of the SYN-ACK (with the client's session parameters) opens the session.
                session.Open = ack == session.InitialSequence;
                return;
            }

            if ((flags & NUL) != 0)
            {
                Send(peer, ACK, session.NextSequence, seq, null);
                return;
            }

            if (segment.Length == HeaderLength || (flags & EAK) != 0)
            {
                // An acknowledgement of what the radio sent; nothing to answer.
                return;
            }

            short distance = (short)(seq - session.LastReceived);
            if (distance <= 0)
            {
                // Already had it: the ACK went missing, so acknowledge again.
                Send(peer, ACK, session.NextSequence, seq, null);
                return;
            }
            if (distance > 1)
            {
                // A segment before this one is missing; the client sends it again.
                return;
            }

            session.LastReceived = seq;
            Send(peer, ACK, session.NextSequence, seq, null);

            byte[] data = new byte[segment.Length - HeaderLength];
            Array.Copy(segment, HeaderLength, data, 0, data.Length);
            Send(peer, (byte)(ACK | (flags & FRG)), session.NextSequence++, seq, data);
        }

        private void Send(IPEndPoint peer, int flags, ushort seq, ushort ack, byte[] payload)
        {
            int payloadLength = payload == null ? 0 : payload.Length;
            byte[] segment = new byte[HeaderLength + payloadLength];
            segment[0] = (byte)flags;
            // As the client writes it: the handshake counts its payload, other segments the header.
            segment[1] = (byte)(((flags & SYN) != 0 ? segment.Length : HeaderLength) / 2);
            segment[2] = (byte)(seq >> 8);
            segment[3] = (byte)seq;
            segment[4] = (byte)(ack >> 8);
            segment[5] = (byte)ack;
            if (payloadLength > 0)
            {
                Array.Copy(payload, 0, segment, HeaderLength, payloadLength);
            }
            udp.Send(segment, segment.Length, peer);
        }

        private class Session
        {
            public ushort PeerInitialSequence;
            public ushort InitialSequence;
            public ushort NextSequence;
            public ushort LastReceived;
            public bool Open;
        }
    }
}
