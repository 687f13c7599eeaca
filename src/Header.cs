/*
 * Holds the DNS header fields. The byte flags must fit their bit widths, because DnsQueryMessage
 * shifts and ORs them into two packed bytes without masking. ID and the counts are written
 * big-endian.
 */
namespace Pritatro.Common.Communication
{
    /// <summary>
    /// DNS Header data
    /// </summary>
    public class Header
    {
        /// <summary>
        /// ID
        /// </summary>
        public ushort ID { get; set; }
        public byte QR { get; set; }
        public byte OPCODE { get; set; }
        public byte AA { get; set; }
        public byte TC { get; set; }
        public byte RD { get; set; }
        public byte RA { get; set; }
        public byte Z { get; set; }
        public byte RCODE { get; set; }
        public ushort QDCOUNT { get; set; }
        public ushort ANCOUNT { get; set; }
        public ushort NSCOUNT { get; set; }
        public ushort ARCOUNT { get; set; }
    }
}
