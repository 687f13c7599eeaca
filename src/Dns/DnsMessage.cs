using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Pritatro.Common.Communication.Dns
{
    /// <summary>
    /// Descripts the Header in message.
    /// </summary>
    public class Header
    {
        /// <summary>
        /// gets or sets the ID, indentifier.
        /// </summary>
        public UInt16 ID { get; set; }

        /// <summary>
        /// gets or sets QR, 1 bit. 0 query message, 1 response message
        /// </summary>
        public Byte QR { get; set; }

        /// <summary>
        /// gets or sets the OPCODE. 4 bit. 0 QUERY;1 IQUERY..
        /// </summary>
        public Byte OPCODE { get; set; }

        /// <summary>
        /// gets or sets AA. Authoritative Answer
        /// </summary>
        public Byte AA { get; set; }

        /// <summary>
        /// gets or sets TC. TrunCation
        /// </summary>
        public Byte TC { get; set; }

        /// <summary>
        /// gets or sets RD, Recursion Desired.
        /// </summary>
        public Byte RD { get; set; }

        /// <summary>
        /// gets or sets RA, Recursion Available
        /// </summary>
        public Byte RA { get; set; }

        /// <summary>
        /// gets or sets Z.
        /// </summary>
        public Byte Z { get; set; }

        /// <summary>
        /// gets or sets RCODE. Response code.
        /// </summary>
        public Byte RCODE { get; set; }

        /// <summary>
        /// gets or sets QDCOUNT.Number of Questions
        /// </summary>
        public UInt16 QDCOUNT { get; set; }

        /// <summary>
        /// gets or sets ANCOUNT. Number of Answers
        /// </summary>
        public UInt16 ANCOUNT { get; set; }

        /// <summary>
        /// gets or sets NSCOUNT. Number of Authorities.
        /// </summary>
        public UInt16 NSCOUNT { get; set; }

        /// <summary>
        /// gets or sets ARCOUNT. Number of Additions.
        /// </summary>
        public UInt16 ARCOUNT { get; set; }
    }

    /// <summary>
    /// Describes the question records.
    /// </summary>
    public class Question
    {
        /// <summary>
        /// gets or sets QNAME, the question query type. e.g. _RMC._TCP.LOCAL
        /// </summary>
        public string QNAME { get; set; }

        /// <summary>
        /// gets or sets QTYPE. Question type. value is from list, 0x0C PTR Record.
        /// </summary>
        public UInt16 QTYPE { get; set; }

        /// <summary>
        /// gets or sets QCLASS. Question class . value is : 1.Internet(IN).
        /// </summary>
        public UInt16 QClass { get; set; }
    }

    /// <summary>
    /// Descripts the resouce record in dns.
    /// </summary>
    public class ResourceRecord
    {
        /// <summary>
        /// gets or sets NAME. Record name.
        /// </summary>
        public string NAME { get; set; }

        /// <summary>
        /// gets or sets TYPE. Record type.
        /// </summary>
        public UInt16 TYPE { get; set; }

        /// <summary>
        /// gets or sets CLASS. Record class.
        /// </summary>
        public UInt16 CLASS { get; set; }

        /// <summary>
        /// gets or sets TTL. Time to live.
        /// </summary>
        public UInt32 TTL { get; set; }

        /// <summary>
        /// gets or sets RDLENGTH. Data length.
        /// </summary>
        public UInt16 RDLENGTH { get; set; }

        /// <summary>
        /// gets or sets RDATA. Content.
        /// </summary>
        public byte[] RDATA { get; set; }
    }

    /// <summary>
    /// descripts the DNS A record.
    /// </summary>
    public class RecordA : ResourceRecord
    {
        /// <summary>
        /// gets or sets the IP address
        /// </summary>
        public String IP { get; set; }
    }

    /// <summary>
    /// Descripts the DNS AAA record.
    /// </summary>
    public class RecordAAA : ResourceRecord
    {
        /// <summary>
        /// gets or sets the IPV6 address
        /// </summary>
        public string IPV6 { get; set; }
    }

    /// <summary>
    /// Descripts the DNS SRV record.
    /// </summary>
    public class RecordSRV : ResourceRecord
    {
        /// <summary>
        /// gets or sets the DNS server priority
        /// </summary>
        public UInt16 Priority { get; set; }

        /// <summary>
        /// gets or sets the DNS server weight
        /// </summary>
        public UInt16 Weight { get; set; }

        /// <summary>
        /// gets or sets the port
        /// </summary>
        public UInt16 Port { get; set; }

        /// <summary>
        /// gets or sets the target
        /// </summary>
        public string Target { get; set; }
    }

    /// <summary>
    /// Descripts the DNS PTR record.
    /// </summary>
    public class RecordPTR : ResourceRecord
    {
        /// <summary>
        /// describes the DomainName.
        /// </summary>
        public string DomainName { get; set; }
    }

    /// <summary>
    /// Descripts the DNS TXT record.
    /// </summary>
    public class RecordTXT : ResourceRecord
    {
        /// <summary>
        /// gets or sets TXT.
        /// </summary>
        public Dictionary<string, string> Txts { get; set; }

        /// <summary>
        /// gets or sets the txt length
        /// </summary>
        public byte TxtLength { get; set; }

        /// <summary>
        /// initializes a new instance of RecordTXT class.
        /// </summary>
        public RecordTXT()
        {
            // Created here so the TXT decoder can add key/value pairs at once; a new record starts
            // with an empty map, never null.
            this.Txts = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Descripts the DNS OPT record.
    /// 
    /// OPT record structure
    /// ------------------------------------------------------------------
    /// | 1 bit Cash Flush | 15 bits UDP Payload Size|                     |
    /// ------------------------------------------------------------------
    /// | 1 byte extended RCODE |1 byte EDNS(0) Version  | 2 bytes  Z   
    /// ------------------------------------------------------------------
    /// </summary>
    public class RecordOPT : ResourceRecord
    {
        /// <summary>
        /// gets or sets the UDP Payload Size. Maximum size of UDP package
        /// </summary>
        public UInt16 UDPPayloadSize { get; set; }

        /// <summary>
        /// gets or sets Cash flush.
        /// </summary>
        public byte CacheFlush { get; set; }

        /// <summary>
        /// gets or sets the extended RCode. This value places the most significant eight bits of the extended 12-bit RCODE. The four bits defined in Section 4.1.1 form the least significant bits.
        /// </summary>
        public byte ExtendedRCODE { get; set; }

        /// <summary>
        /// gets or sets the EDNS0 version. The version of the EDNS implementation.
        /// </summary>
        public byte EDNS0Version { get; set; }

        /// <summary>
        /// gets or sets the Z. Currently unused bit field.
        /// </summary>
        public UInt16 Z { get; set; }
    }

    /// <summary>
    /// This is DNS message base class.
    /// </summary>
    public class DnsBaseMessage : BaseMessage
    {
        /// <summary>
        /// gets or sets the message header.
        /// </summary>
        public Header Header { get; set; }

        /// <summary>
        /// gets or sets the question records.
        /// </summary>
        public List<Question> Questions { get; set; }

        /// <summary>
        /// gets or sets the Answer records.
        /// </summary>
        public List<ResourceRecord> Answers { get; set; }

        /// <summary>
        /// gets or sets the authoritya records.
        /// </summary>
        public List<ResourceRecord> Authorities { get; set; }

        /// <summary>
        /// gets or sets the Additions records.
        /// </summary>
        public List<ResourceRecord> Additionals { get; set; }

        /// <summary>
        /// Builds the command message.
        /// </summary>
        /// <param name="sendBuffer">send buffer.</param>
        /// <returns>the actual message length.</returns>
        /// <exception cref="System.NotImplementedException">throw all the time.</exception>
        public override int BuildCommandMessage(byte[] sendBuffer)
        {
            // Always throws. A derived message must override this to build anything;
            // DnsResponseMessage passes its call straight here, so building a response throws too.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Decodes the replay message.
        /// </summary>
        /// <param name="replyBuffer">received buffer.</param>
        /// <param name="offset">received buffer offset.</param>
        /// <param name="length">received buffer length.</param>
        /// <exception cref="System.NotImplementedException">throw all the time.</exception>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // Always throws; DnsResponseMessage replaces this with its own decoder and does not
            // call the base.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Holds the DNS settings read from an XML file whose root element is DNSConfig, with GroupIP,
    /// Port, OTAPTCP and PasswordIndex as direct children.
    /// </summary>
    public class DnsConfig
    {
        public string GroupIP { get; set; }
        public int Port { get; set; }
        public string OTAPTCP { get; set; }
        public string PasswordIndex { get; set; }

        /// <summary>
        /// Each setting is replaced only when its element is present, so absent elements keep the
        /// value the property already had (null for the strings, 0 for Port on a new instance).
        /// </summary>
        public void LoadConfig(string configFilePath)
        {
            // A null path is ignored and leaves every property as it was.
            if (configFilePath == null) return;
            // Any failure (missing file, unreadable XML, bad Port text) is caught and discarded,
            // so the caller gets no signal; properties set before the failure keep their new
            // values.
            try
            {
                using (var fileStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities named in the file are not
                    // fetched while loading.
                    doc.XmlResolver = null;
                    doc.Load(fileStream);
                    // Paths start at the document node, so the root must be named exactly
                    // DNSConfig; XPath names are case-sensitive.
                    XmlNode node = doc.SelectSingleNode("DNSConfig/GroupIP");
                    if (node != null)
                    {
                        this.GroupIP = node.InnerText;
                    }
                    node = doc.SelectSingleNode("DNSConfig/Port");
                    if (node != null)
                    {
                        // Int32.Parse throws on empty or non-numeric text such as "53a"; the catch
                        // then ends loading here, so OTAPTCP and PasswordIndex are not read from
                        // that file.
                        this.Port = Int32.Parse(node.InnerText);
                    }
                    node = doc.SelectSingleNode("DNSConfig/OTAPTCP");
                    if (node != null)
                    {
                        this.OTAPTCP = node.InnerText;
                    }
                    node = doc.SelectSingleNode("DNSConfig/PasswordIndex");
                    if (node != null)
                    {
                        this.PasswordIndex = node.InnerText;
                    }
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Fixed names and sizes shared by the DNS config loader and the response decoder.
    /// </summary>
    public class DnsConfigConstants
    {
        private static string _binDir=string.Empty;
        public static readonly string DNS_CONFIG_METADATA_FOLDER = "DNS";
        public static readonly string DNS_METADATA_FOLDER = "MetaData";
        public static readonly string DNS_CONFIG_FILE = "DNSConfig.xml";
        /// <summary>
        /// A DNS message header is 12 bytes: ID (2), flags (2) and four 16-bit counts (8), so the
        /// question section starts at index 12.
        /// </summary>
        public static readonly Int32 DNS_BODY_START_INDEX = 12;

        /// <summary>
        /// Built again on every read from the folder of the executing assembly, giving &lt;that
        /// folder&gt;/MetaData/DNS/DNSConfig.xml; nothing here checks that the file exists.
        /// </summary>
        public static string ConfigFilePath
        {
            get
            {
                string basePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string configFile = Path.Combine(basePath, DnsConfigConstants.DNS_METADATA_FOLDER, DnsConfigConstants.DNS_CONFIG_METADATA_FOLDER, DnsConfigConstants.DNS_CONFIG_FILE);
                return configFile;
            }
        }
    }
}
