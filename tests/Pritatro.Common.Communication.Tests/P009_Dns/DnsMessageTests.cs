/*
 * Checks the DNS message classes against byte arrays built by hand in DNS wire format. Name writes
 * each label as a length byte followed by its ASCII text and ends with a zero byte. Record appends
 * a two-byte type, class 1, a TTL of 120 and the data length. One test builds a PTR query; the
 * other decodes a reply that holds PTR, TXT, SRV and A records and uses name compression.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace Pritatro.Common.Communication.Tests.P009_Dns
{
    public class DnsMessageTests
    {
        private static IEnumerable<byte> Name(params string[] labels)
        {
            return labels.SelectMany(l => new[] { (byte)l.Length }.Concat(Encoding.ASCII.GetBytes(l))).Concat(new byte[] { 0 });
        }

        private static IEnumerable<byte> Record(IEnumerable<byte> name, byte type, params byte[] data)
        {
            // The data length goes only into the low byte of the two-byte length field, so data
            // must stay under 256 bytes.
            return name.Concat(new byte[] { 0, type, 0, 1, 0, 0, 0, 120, 0, (byte)data.Length }).Concat(data);
        }

        [Fact]
        public void PtrQueryIsBuiltAsOneQuestion()
        {
            var buffer = new byte[512];

            int length = new DnsQueryMessage("_otap._tcp.local", 12).BuildCommandMessage(buffer);

            // The header has ID 0, flags 0, one question and no records; then come the name, type
            // 12 (PTR) and class 1.
            byte[] expected = new byte[] { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 }
                .Concat(Name("_otap", "_tcp", "local")).Concat(new byte[] { 0, 12, 0, 1 }).ToArray();
            Assert.Equal(expected, buffer.Take(length).ToArray());
        }

        [Fact]
        public void ReplyWithPtrTxtSrvAndARecordsIsDecoded()
        {
            // Offset 40 is 12 header bytes, plus 18 bytes of the encoded _otap._tcp.local name,
            // plus 10 bytes of type, class, TTL and length.
            byte[] radio = { 0xC0, 40 };   // the instance name, at offset 40 inside the PTR data
            byte[] reply = new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 3 }
                .Concat(Record(Name("_otap", "_tcp", "local"), 12, new byte[] { 6 }.Concat(Encoding.ASCII.GetBytes("radio1")).Concat(new byte[] { 0xC0, 12 }).ToArray()))
                .Concat(Record(radio, 16, new byte[] { 6 }.Concat(Encoding.ASCII.GetBytes("sn=123")).Concat(new byte[] { 8 }).Concat(Encoding.ASCII.GetBytes("model=H1")).ToArray()))
                .Concat(Record(radio, 33, new byte[] { 0, 0, 0, 0, 0x1F, 0x90 }.Concat(Name("radio1", "local")).ToArray()))
                .Concat(Record(Name("radio1", "local"), 1, 127, 0, 0, 1))
                .ToArray();

            var response = new DnsResponseMessage();
            response.DecodeReplyMessage(reply, 0, reply.Length);

            Assert.Equal("radio1._otap._tcp.local", Assert.Single(response.PTRS).DomainName);
            var txt = Assert.Single(response.TXTS);
            Assert.Equal("radio1._otap._tcp.local", txt.NAME);
            Assert.Equal("123", txt.Txts["sn"]);
            Assert.Equal("H1", txt.Txts["model"]);
            var srv = Assert.Single(response.SRVS);
            Assert.Equal(8080, srv.Port);
            Assert.Equal("radio1.local", srv.Target);
            Assert.Equal("127.0.0.1", Assert.Single(response.AS).IP);
        }
    }
}
