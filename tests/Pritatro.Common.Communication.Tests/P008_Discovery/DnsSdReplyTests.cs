/*
 * Builds an mDNS response by hand and passes it to DNSSDDetector's private DecodeMDNSMessage
 * through reflection. The same detector decodes the reply twice, with only the TTL changed. With
 * TTL 120 the result must attach a WiFi radio profile, and with TTL 0 it must detach the named
 * service. Name and Record write the DNS wire format without name compression.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Pritatro.Common.Communication.DeviceDiscovery;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P008_Discovery
{
    public class DnsSdReplyTests
    {
        private static IEnumerable<byte> Name(params string[] labels)
        {
            // Each label is written as a length byte followed by ASCII, and a zero byte ends the
            // name; for example, ("_tcp", "local") becomes 4 "_tcp" 5 "local" 0.
            return labels.SelectMany(l => new[] { (byte)l.Length }.Concat(Encoding.ASCII.GetBytes(l))).Concat(new byte[] { 0 });
        }

        private static IEnumerable<byte> Record(IEnumerable<byte> name, byte type, byte ttl, params byte[] data)
        {
            // Writes a two-byte type, class 1, a four-byte TTL and a two-byte data length, with
            // only the low byte set in each, so data must be under 256 bytes and the TTL 0 to 255.
            return name.Concat(new byte[] { 0, type, 0, 1, 0, 0, 0, ttl, 0, (byte)data.Length }).Concat(data);
        }

        private static OriginalPnPMsg Decode(DNSSDDetector detector, byte ttl)
        {
            string[] radio = { "APX Sample_123ABC", "_otap", "_tcp", "local" };
            // The header has id 0, flags 0x8400 and an answer count of 4. The four records are:
            // PTR (12) from service to instance; TXT (16) holding one 9-byte string; SRV (33) with
            // port 0x1F42, which is 8002, targeting radio1.local; and A (1) with 127.0.0.1.
            byte[] reply = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 4, 0, 0, 0, 0 }
                .Concat(Record(Name("_otap", "_tcp", "local"), 12, ttl, Name(radio).ToArray()))
                .Concat(Record(Name(radio), 16, ttl, new byte[] { 9 }.Concat(Encoding.ASCII.GetBytes("sn=123ABC")).ToArray()))
                .Concat(Record(Name(radio), 33, ttl, new byte[] { 0, 0, 0, 0, 0x1F, 0x42 }.Concat(Name("radio1", "local")).ToArray()))
                .Concat(Record(Name("radio1", "local"), 1, ttl, 127, 0, 0, 1))
                .ToArray();
            // The private instance method is found by name, invoked with the raw message, and its
            // result is cast.
            MethodInfo decode = typeof(DNSSDDetector).GetMethod("DecodeMDNSMessage", BindingFlags.Instance | BindingFlags.NonPublic);
            var raw = new RawMDNSMessage { Message = reply, RemotePoint = new IPEndPoint(IPAddress.Loopback, 5353) };
            return (OriginalPnPMsg)decode.Invoke(detector, new object[] { raw });
        }

        [Fact]
        public void ReplyWithTheRadioRecordsGivesItsProfileAndAGoodbyeDetachesIt()
        {
            var detector = new DNSSDDetector();

            OriginalPnPMsg arrival = Decode(detector, 120);
            Assert.Equal(DevPnPAction.DeviceAttached, arrival.m_DeviceAction);
            var profile = Assert.IsType<LDTRadioProfile>(arrival.radioProfile);
            // Per the assertions, the serial comes from the TXT record, the address from the A
            // record, and the port text from the SRV record.
            Assert.Equal(DNSSDDetector.ASTRO_WIFI_PID, profile.PID);
            Assert.Equal("123ABC", profile.RadioSerialNumber);
            Assert.Equal("127.0.0.1", profile.IPAddress);
            Assert.Equal("8002", profile.PortName);
            Assert.Equal(RadioType.WIFI, profile.RadioType);
            Assert.Equal("WiFi_APX_123ABC", profile.RadioIdString);

            // The same reply with TTL 0 is a goodbye, and the detached name is the instance's
            // labels joined by dots.
            OriginalPnPMsg goodbye = Decode(detector, 0);
            Assert.Equal(DevPnPAction.DeviceDetached, goodbye.m_DeviceAction);
            Assert.Equal("APX Sample_123ABC._otap._tcp.local", goodbye.sDeviceName);
        }
    }
}
