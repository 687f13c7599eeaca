// Part of the radio stand-in (a plain stand-in for the radio device, which cannot be had here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RadioStandIn
{
    /// <summary>
    /// The radio's DNS-SD side on Wi-Fi: announces its service instance on the mDNS group when it starts,
    /// answers the PTR queries for its service type with the PTR, TXT (serial number), SRV (radio port) and
    /// A (its address) records, and says goodbye (the PTR with TTL 0) when it stops. The group is reached
    /// through the route this machine has for it. Settings: `dnsGroup` (224.0.0.251), `dnsPort` (5353),
    /// `dnsService` (_otap._tcp.local), `dnsName` (the instance label, by default the Astro model and the
    /// serial number), `serial`, `xcmpPort` (8002), `address`.
    /// </summary>
    public class DnsSdResponder : IDisposable
    {
        private const ushort TypeA = 1;
        private const ushort TypePtr = 12;
        private const ushort TypeTxt = 16;
        private const ushort TypeSrv = 33;
        private const ushort TypeAny = 255;
        private const uint TimeToLive = 120;

        private readonly UdpClient client;
        private readonly IPEndPoint group;
        private readonly string service;
        private readonly string instance;
        private readonly string host;
        private readonly string serial;
        private readonly ushort port;
        private readonly IPAddress address;
        private readonly Thread receiver;
        private volatile bool stopped;

        public DnsSdResponder(StandInSettings settings)
        {
            group = new IPEndPoint(IPAddress.Parse(settings.Get("dnsGroup", "224.0.0.251")), settings.GetInt("dnsPort", 5353));
            service = settings.Get("dnsService", "_otap._tcp.local");
            serial = settings.Get("serial", "867TSA0001");
            instance = settings.Get("dnsName", "APX Standin_" + serial) + "." + service;
            host = "radio-standin.local";
            port = (ushort)settings.GetInt("xcmpPort", 8002);
            address = IPAddress.Parse(settings.Address);

            client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Any, group.Port));
            client.JoinMulticastGroup(group.Address);
            receiver = new Thread(Receive) { IsBackground = true };
            receiver.Start();
            Send(TimeToLive);
        }

        private void Receive()
        {
            while (!stopped)
            {
                try
                {
                    IPEndPoint sender = null;
                    byte[] message = client.Receive(ref sender);
                    if (AsksForService(message))
                    {
                        Send(TimeToLive);
                    }
                }
                catch (SocketException)
                {
                    // Closed on stop; a failed receive is otherwise skipped.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// True for a query (QR bit clear) whose questions name the service type, for PTR or any type.
        /// </summary>
        private bool AsksForService(byte[] message)
        {
            if (message.Length < 12 || (message[2] & 0x80) != 0)
            {
                return false;
            }
            int questions = (message[4] << 8) | message[5];
            int offset = 12;
            for (int i = 0; i < questions && offset < message.Length; i++)
            {
                var labels = new List<string>();
                while (offset < message.Length && message[offset] != 0)
                {
                    labels.Add(Encoding.UTF8.GetString(message, offset + 1, message[offset]));
                    offset += message[offset] + 1;
                }
                offset++;
                if (offset + 4 > message.Length)
                {
                    return false;
                }
                int type = (message[offset] << 8) | message[offset + 1];
                offset += 4;
                if (string.Join(".", labels) == service && (type == TypePtr || type == TypeAny))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the response with the instance's records, all with the given TTL (0 says goodbye).
        /// </summary>
        private void Send(uint ttl)
        {
            var reply = new List<byte> { 0, 0, 0x84, 0, 0, 0, 0, 4, 0, 0, 0, 0 };
            reply.AddRange(Record(service, TypePtr, ttl, Name(instance)));
            reply.AddRange(Record(instance, TypeTxt, ttl, Text("sn=" + serial)));
            reply.AddRange(Record(instance, TypeSrv, ttl, new byte[] { 0, 0, 0, 0, (byte)(port >> 8), (byte)port }.Concat(Name(host)).ToArray()));
            reply.AddRange(Record(host, TypeA, ttl, address.GetAddressBytes()));
            try
            {
                client.Send(reply.ToArray(), reply.Count, group);
            }
            catch (SocketException)
            {
                // No route to the group on this machine: nobody can hear the radio.
            }
        }

        private static byte[] Name(string name)
        {
            return name.Split('.').SelectMany(label => Text(label)).Concat(new byte[] { 0 }).ToArray();
        }

        private static byte[] Text(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return new[] { (byte)bytes.Length }.Concat(bytes).ToArray();
        }

        private static IEnumerable<byte> Record(string name, ushort type, uint ttl, byte[] data)
        {
            return Name(name)
                .Concat(new byte[] { (byte)(type >> 8), (byte)type, 0, 1 })
                .Concat(new[] { (byte)(ttl >> 24), (byte)(ttl >> 16), (byte)(ttl >> 8), (byte)ttl })
                .Concat(new[] { (byte)(data.Length >> 8), (byte)data.Length })
                .Concat(data);
        }

        /// <summary>
        /// Says goodbye and stops answering.
        /// </summary>
        public void Dispose()
        {
            stopped = true;
            Send(0);
            client.Close();
            receiver.Join(1000);
        }
    }
}
