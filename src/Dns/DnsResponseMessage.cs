/*
 * Decodes a received DNS reply in wire format into header fields, questions and three lists of
 * typed resource records. The 12-byte header is read first, and its four counts decide how many
 * questions, answers, authorities and additionals are then read in that order. One int cursor is
 * passed by ref through the resolvers and the Get helpers. Each helper leaves the cursor on the
 * last byte it consumed, and each per-entry resolver steps it one past so that the next entry
 * starts there. Compressed names are expanded by GetStringIncludingPointer, and the PTRS, TXTS, AS
 * and SRVS getters filter the decoded lists by record type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Pritatro.Common.Communication.Dns
{
    /// <summary>
    /// This is DNS response message class.
    /// </summary>
    public class DnsResponseMessage : DnsBaseMessage
    {
        /// <summary>
        /// gets the  ptr list
        /// </summary>
        public List<RecordPTR> PTRS
        {
            // Builds a new list on each call from Answers first and then Additionals, keeping
            // their order; Authorities are not searched. The list is a copy, but the records in it
            // are the same objects held by the message.
            get
            {
                List<RecordPTR> p = new List<RecordPTR>();
                // The cast in the foreach cannot fail, because Where has already kept only
                // RecordPTR items.
                foreach (RecordPTR ptr in Answers.Where(m => (m is RecordPTR)))
                {
                    p.Add(ptr);
                }
                foreach (RecordPTR ptr in Additionals.Where(m => (m is RecordPTR)))
                {
                    p.Add(ptr);
                }
                return p;
            }
        }

        /// <summary>
        /// gets the txts
        /// </summary>
        public List<RecordTXT> TXTS
        {
            // Same pattern as PTRS: Answers and then Additionals, as a fresh list on each call.
            get
            {
                List<RecordTXT> txts = new List<RecordTXT>();
                foreach (RecordTXT txt in Answers.Where(m => (m is RecordTXT)))
                {
                    txts.Add(txt);
                }
                foreach (RecordTXT txt in Additionals.Where(m => (m is RecordTXT)))
                {
                    txts.Add(txt);
                }
                return txts;
            }
        }

        /// <summary>
        /// get the A list.
        /// </summary>
        public List<RecordA> AS
        {
            // Same pattern as PTRS, for A records.
            get
            {
                List<RecordA> list = new List<RecordA>();
                foreach (RecordA a in Answers.Where(m => (m is RecordA)))
                {
                    list.Add(a);
                }
                foreach (RecordA a in Additionals.Where(m => (m is RecordA)))
                {
                    list.Add(a);
                }
                return list;
            }
        }

        /// <summary>
        /// gets the SRV list
        /// </summary>
        public List<RecordSRV> SRVS
        {
            // Same pattern as PTRS, for SRV records.
            get
            {
                List<RecordSRV> list = new List<RecordSRV>();
                foreach (RecordSRV a in Answers.Where(m => (m is RecordSRV)))
                {
                    list.Add(a);
                }
                foreach (RecordSRV a in Additionals.Where(m => (m is RecordSRV)))
                {
                    list.Add(a);
                }
                return list;
            }
        }

        /// <summary>
        /// Initializes a new instance of DnsResponseMessage class
        /// </summary>       
        public DnsResponseMessage()
        {
            // The header and all four lists must exist before decoding, because CheckReplyHeader
            // writes into Header and AddToList appends to the lists. The lists are never cleared,
            // so decoding a second buffer into the same instance appends to the records already
            // there.
            this.Header = new Header();
            this.Questions = new List<Question>();
            this.Answers = new List<ResourceRecord>();
            this.Authorities = new List<ResourceRecord>();
            this.Additionals = new List<ResourceRecord>();
        }

        /// <summary>
        /// Builds the command message.
        /// </summary>
        /// <param name="sendBuffer">the command message buffer.</param>
        /// <returns>actual message length.</returns>
        public override int BuildCommandMessage(byte[] sendBuffer)
        {
            return base.BuildCommandMessage(sendBuffer);
        }

        /// <summary>
        /// decodes the reply message.
        /// </summary>
        /// <param name="replyBuffer">replied buffer.</param>
        /// <param name="offset">the buffer offset</param>
        /// <param name="length">the buffer length.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // The exception reports the parameter name "buffer", not "replyBuffer".
            if (replyBuffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // A buffer shorter than the 12-byte header is ignored without error, and the message
            // stays empty.
            if (replyBuffer.Length < DnsConfigConstants.DNS_BODY_START_INDEX)
            {
                return;
            }

            // The header is always read from index 0 of the buffer, whatever offset is passed.
            this.CheckReplyHeader(replyBuffer);

            // The body walk starts at index 12, not at offset. DecodeBytes does not use length, so
            // the walk is bounded only by the header counts and the record lengths.
            this.DecodeBytes(replyBuffer, DnsConfigConstants.DNS_BODY_START_INDEX, length);
        }

        private void DecodeBytes(byte[] buffer, int offset, int length)
        {
            // The loops must run in this order, because each record starts where the previous one
            // left the shared cursor. The last argument tells AddToList which list receives the
            // record.
            for (int i = 0; i < this.Header.QDCOUNT; i++)
            {
                this.ResolveQuestionRecord(buffer, ref offset);
            }
            for (int i = 0; i < this.Header.ANCOUNT; i++)
            {
                this.ResolveResourceRecord(buffer, ref offset, 0);
            }
            for (int i = 0; i < this.Header.NSCOUNT; i++)
            {
                this.ResolveResourceRecord(buffer, ref offset, 1);
            }
            for (int i = 0; i < this.Header.ARCOUNT; i++)
            {
                this.ResolveResourceRecord(buffer, ref offset, 2);
            }
        }

        private void CheckReplyHeader(byte[] buffer)
        {
            // Multi-byte fields are big-endian; for example, bytes 0x12 0x34 give ID 0x1234.
            this.Header.ID = (UInt16)((UInt16)(buffer[0] << 8) | buffer[1]);
            // Flags are masked but not shifted, so each property holds the bit at its wire
            // position. For example, byte 2 = 0x84 gives QR 0x80, AA 0x04 and OPCODE 0. An opcode
            // of 2 is stored as 0x10.
            this.Header.QR = (Byte)(buffer[2] & 0x80);
            this.Header.OPCODE = (Byte)(buffer[2] & 0x78);
            this.Header.AA = (Byte)(buffer[2] & 0x04);
            this.Header.TC = (Byte)(buffer[2] & 0x02);
            this.Header.RD = (Byte)(buffer[2] & 0x01);
            this.Header.RA = (Byte)(buffer[3] & 0x80);
            this.Header.Z = (Byte)(buffer[3] & 0x70);
            // RCODE sits in the low bits, so it is the only flag field that comes out as a plain
            // value from 0 to 15.
            this.Header.RCODE = (Byte)(buffer[3] & 0x0F);
            // For example, bytes 4 and 5 = 0x00 0x02 give QDCOUNT 2.
            this.Header.QDCOUNT = (UInt16)((UInt16)(buffer[4] << 8) | buffer[5]);
            this.Header.ANCOUNT = (UInt16)((UInt16)(buffer[6] << 8) | buffer[7]);
            this.Header.NSCOUNT = (UInt16)((UInt16)(buffer[8] << 8) | buffer[9]);
            this.Header.ARCOUNT = (UInt16)((UInt16)(buffer[10] << 8) | buffer[11]);
        }

        /// <summary>
        /// Expands a possibly compressed name starting at ind and returns it as a dotted string. It
        /// does not report where the name ended, so callers move the cursor themselves, using the
        /// pointer size or RDLENGTH.
        /// </summary>
        private string GetStringIncludingPointer(byte[] bytes, int ind)
        {
            string res = "";
            int start = ind;
            while (bytes[ind] != 0)
            {
                if ((bytes[ind] & 0xc0) == 0xc0)
                {
                    //point, must refer to a name placed before the current one
                    int off = (bytes[ind] & 0x0f) << 8;
                    // The pointer offset is the low four bits of the first byte followed by the
                    // whole second byte. For example, C0 0C gives 12, the first byte after the
                    // header.
                    int v = bytes[++ind];
                    int target = off + v;
                    // Every jump must land strictly before the start of the segment being read.
                    // Each jump therefore moves backward, which rules out pointer loops. A pointer
                    // to the same or a later position throws.
                    if (target >= start)
                    {
                        throw new IndexOutOfRangeException("Name compression pointer does not point to an earlier position.");
                    }
                    start = target;
                    ind = target;
                    // When a jump lands on a zero terminator, the loop ends and a trailing dot is
                    // added; for example, "local" followed by a pointer to a zero byte returns
                    // "local.".
                    if (res.Length > 0 && bytes[ind] == 0)
                    {
                        res += ".";
                    }
                    continue;
                }
                else
                {
                    // A byte without the 0xC0 bits is a label length. The label's bytes follow it,
                    // and ind ends on the next length byte.
                    byte len = bytes[ind];
                    byte[] push = new byte[len];
                    for (int j = 0; j < len; j++)
                    {
                        push[j] = bytes[++ind];
                    }
                    if (res.Length > 0)
                    {
                        res += ".";
                    }
                    // Encoding.ASCII turns any byte above 0x7F into '?'.
                    res += Encoding.ASCII.GetString(push);
                    ind++;
                }
            }
            return res;
        }

        private void ResolveQuestionRecord(byte[] bytes, ref int ind)
        {
            string name = "";
            // A name that is only a pointer takes two bytes, and ind is left on the second of
            // them.
            if ((bytes[ind] & 0xc0) == 0xc0)
            {
                //point
                int off = (bytes[ind] & 0x0f) << 8;
                int v = bytes[++ind];
                string r1 = GetStringIncludingPointer(bytes, off + v);
                if (name.Length > 0)
                {
                    name += ".";
                }
                name += r1;
            }
            else
            {
                //域名
                while (bytes[ind] != 0 && ind < bytes.LongLength)
                {
                    // A pointer inside a name ends it, so the loop breaks with ind on the
                    // pointer's second byte. Otherwise the loop stops on the zero terminator. In
                    // both cases ind ends on the name's last byte.
                    if ((bytes[ind] & 0xc0) == 0xc0)
                    {
                        //point
                        int off = (bytes[ind] & 0x0f) << 8;
                        int v = bytes[++ind];
                        string r1 = GetStringIncludingPointer(bytes, off + v);
                        if (name.Length > 0)
                        {
                            name += ".";
                        }
                        name += r1;
                        break;
                    }
                    else
                    {
                        byte len = bytes[ind];
                        byte[] push = new byte[len];
                        for (int j = 0; j < len; j++)
                        {
                            push[j] = bytes[++ind];
                        }
                        if (name.Length > 0)
                        {
                            name += ".";
                        }
                        name += Encoding.ASCII.GetString(push);
                        // Moves from the label's last character to the next length byte, or to the
                        // terminator.
                        ind++;
                    }
                }
            }
            Question q = new Question();
            q.QNAME = name;
            // Each ++ind steps past the last byte consumed. QTYPE and QCLASS together take the
            // four bytes after the name.
            q.QTYPE = (UInt16)(((UInt16)bytes[++ind] << 8) | bytes[++ind]);
            q.QClass = (UInt16)(((UInt16)bytes[++ind] << 8) | bytes[++ind]);
            // Leaves the cursor on the first byte of the next entry.
            ++ind;
            this.Questions.Add(q);
        }

        /// <summary>
        /// Record type 0 goes to Answers, 1 to Authorities and 2 to Additionals. Any other value
        /// drops the record.
        /// </summary>
        private void AddToList(ResourceRecord record, int recordType)
        {
            switch (recordType)
            {
                case 0:
                    this.Answers.Add(record);
                    break;
                case 1:
                    this.Authorities.Add(record);
                    break;
                case 2:
                    this.Additionals.Add(record);
                    break;
            }
        }

        private void ResolveResourceRecord(byte[] bytes, ref int ind, int recordType)
        {
            string name = "";
            // A zero first byte is the root name. The name stays empty and ind stays on that byte,
            // so it counts as the single byte consumed for the name.
            if (bytes[ind] != 0)
            {
                if ((bytes[ind] & 0xc0) == 0xc0)
                {
                    //point
                    int off = (bytes[ind] & 0x0f) << 8;
                    int v = bytes[++ind];
                    string r1 = GetStringIncludingPointer(bytes, off + v);
                    if (name.Length > 0)
                    {
                        name += ".";
                    }
                    name += r1;
                }
                else
                {
                    while (bytes[ind] != 0 && ind < bytes.LongLength)
                    {
                        if ((bytes[ind] & 0xc0) == 0xc0)
                        {
                            //point
                            int off = (bytes[ind] & 0x0f) << 8;
                            int v = bytes[++ind];
                            string r1 = GetStringIncludingPointer(bytes, off + v);
                            if (name.Length > 0)
                            {
                                name += ".";
                            }
                            name += r1;
                            break;
                        }
                        else
                        {
                            byte len = bytes[ind];
                            byte[] push = new byte[len];
                            for (int j = 0; j < len; j++)
                            {
                                push[j] = bytes[++ind];
                            }
                            if (name.Length > 0)
                            {
                                name += ".";
                            }
                            name += Encoding.ASCII.GetString(push);
                            ind++;
                        }
                    }
                }
            }
            // The two bytes after the name are the record TYPE. Each Get helper then reads class,
            // TTL and RDLENGTH from the bytes after these two.
            UInt16 type = (UInt16)(((UInt16)bytes[++ind] << 8) | bytes[++ind]);
            // The cases are the standard DNS type codes: 1 is A, 12 PTR, 16 TXT, 28 AAAA, 33 SRV
            // and 41 OPT.
            switch (type)
            {
                case 1:
                    {
                        RecordA a = new RecordA();
                        a.NAME = name;
                        a.TYPE = type;
                        GetARecord(bytes, ref ind, a);
                        AddToList(a, recordType);
                    }
                    break;
                case 12:/*0C*/
                    {
                        RecordPTR ptr = new RecordPTR();
                        ptr.NAME = name;
                        ptr.TYPE = type;
                        GetPTRRecord(bytes, ref ind, ptr);
                        AddToList(ptr, recordType);
                    }
                    break;
                case 16:/*10*/
                    {
                        RecordTXT txt = new RecordTXT();
                        txt.NAME = name;
                        txt.TYPE = type;
                        GetTXTRecord(bytes, ref ind, txt);
                        AddToList(txt, recordType);
                    }
                    break;
                case 28:/*1C*/
                    {
                        RecordAAA aaa = new RecordAAA();
                        aaa.NAME = name;
                        aaa.TYPE = type;
                        GetAAARecord(bytes, ref ind, aaa);
                        AddToList(aaa, recordType);
                    }
                    break;
                case 33://21
                    {
                        RecordSRV srv = new RecordSRV();
                        srv.NAME = name;
                        srv.TYPE = type;
                        GetSRVRecord(bytes, ref ind, srv);
                        AddToList(srv, recordType);
                    }
                    break;
                case 41://29
                    {
                        RecordOPT opt = new RecordOPT();
                        opt.NAME = name;
                        opt.TYPE = type;
                        GetOPTRecord(bytes, ref ind, opt);
                        AddToList(opt, recordType);
                    }
                    break;
                // For any other type, the header fields are kept and the RDATA bytes are skipped,
                // so RDATA stays null.
                default:
                    {
                        ResourceRecord common = new ResourceRecord();
                        common.NAME = name;
                        common.TYPE = type;
                        GetCommonRecord(bytes, ref ind, common);
                        AddToList(common, recordType);
                    }
                    break;
            }
            // Each Get helper ends on the last RDATA byte, so this step moves onto the next
            // record.
            ++ind;
        }

        /// <summary>
        /// Class is 2 bytes, TTL 4 and RDLENGTH 2, all big-endian; ind ends on the last RDLENGTH
        /// byte.
        /// </summary>
        private void GetPTRRecord(byte[] bytes, ref int ind, RecordPTR ptr)
        {
            ptr.CLASS = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            ptr.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | (bytes[++ind] << 8) | bytes[++ind]);
            ptr.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            // The target name starts right after RDLENGTH. It is read without moving the cursor
            // because it may end in a pointer of unknown length.
            var str = GetStringIncludingPointer(bytes, ind + 1);
            ptr.DomainName = str;
            // RDLENGTH, not the decoded name, decides how far to skip. For example, a lone pointer
            // C0 0C has RDLENGTH 2.
            ind += ptr.RDLENGTH;
        }

        private void GetARecord(byte[] bytes, ref int ind, RecordA a)
        {
            a.CLASS = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            a.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | (bytes[++ind] << 8) | bytes[++ind]);
            a.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            Byte[] push = new byte[a.RDLENGTH];
            for (int j = 0; j < a.RDLENGTH; j++)
            {
                push[j] = bytes[ind + j + 1];
            }
            // BitConverter uses host byte order. On a little-endian host, wire bytes C0 A8 01 02
            // become 0x0201A8C0, which IPAddress shows as 192.168.1.2. Fewer than four bytes makes
            // ToUInt32 throw ArgumentException.
            UInt32 ip = BitConverter.ToUInt32(push, 0);
            System.Net.IPAddress ipaddress = new System.Net.IPAddress(ip);
            a.IP = ipaddress.ToString();
            ind += a.RDLENGTH;
        }

        private void GetTXTRecord(byte[] bytes, ref int ind, RecordTXT txt)
        {
            txt.CLASS = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            txt.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | (bytes[++ind] << 8) | bytes[++ind]);
            txt.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            // i counts RDATA bytes used: one length byte plus the string for each string. For
            // example, RDLENGTH 8 holding 07 "a=1;b=2" takes 1 + 7. The cursor ends on the last
            // string byte.
            ushort i = 0;
            while (i < txt.RDLENGTH)
            {
                ushort len = bytes[++ind];
                i++;
                i += len;
                Byte[] push = new byte[len];
                for (int j = 0; j < len; j++)
                {
                    push[j] = bytes[ind + 1 + j];
                }
                string txtStr = Encoding.ASCII.GetString(push);
                // Each string is split on ';' and then on '='. Only parts with exactly one '=' are
                // kept, so "flag" and "x=y=z" are ignored.
                string[] detail = txtStr.Split(';');
                foreach (string s in detail)
                {
                    var iddetail = s.Split('=');
                    if (iddetail.Length == 2)
                    {
                        // Dictionary.Add throws ArgumentException if the same key appears twice in
                        // one record.
                        txt.Txts.Add(iddetail[0], iddetail[1]);
                    }
                }
                ind += len;
            }
        }

        private void GetAAARecord(byte[] bytes, ref int ind, RecordAAA aaa)
        {
            aaa.CLASS = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            aaa.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | (bytes[++ind] << 8) | bytes[++ind]);
            aaa.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            Byte[] push = new byte[aaa.RDLENGTH];
            for (int j = 0; j < aaa.RDLENGTH; j++)
            {
                push[j] = bytes[ind + j + 1];
            }
            UInt32 ip = BitConverter.ToUInt32(push, 0);
            // IPAddress(byte[]) gives an IPv6 address for 16 bytes and IPv4 for 4, and throws
            // ArgumentException for any other length.
            System.Net.IPAddress ipaddress = new System.Net.IPAddress(push);
            aaa.IPV6 = ipaddress.ToString();
            ind += aaa.RDLENGTH;
        }

        private void GetSRVRecord(byte[] bytes, ref int ind, RecordSRV srv)
        {
            srv.CLASS = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            srv.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | (bytes[++ind] << 8) | bytes[++ind]);
            srv.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            // Priority, weight and port take the first 6 bytes of RDATA, and the target name
            // follows them.
            srv.Priority = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            srv.Weight = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            srv.Port = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            srv.Target = GetStringIncludingPointer(bytes, ind + 1);
            // Skips the rest of RDATA after the 6 fixed bytes. For example, RDLENGTH 8 with a
            // 2-byte pointer target moves ind by 2.
            ind += srv.RDLENGTH - 6;
        }

        private void GetOPTRecord(byte[] bytes, ref int ind, RecordOPT opt)
        {
            // The OPT record reuses the class bytes: the top bit is kept as CacheFlush (0 or 0x80)
            // and the other 15 bits as UDPPayloadSize. For example, 0x85 0xA0 gives CacheFlush
            // 0x80 and UDPPayloadSize 1440. CLASS and TTL stay 0.
            opt.CacheFlush = (Byte)(bytes[ind + 1] & 0x80);
            opt.UDPPayloadSize = (UInt16)((((bytes[++ind] & 0x7F) << 8) | bytes[++ind]));
            // The TTL bytes are split into extended RCODE, version and a 2-byte Z.
            opt.ExtendedRCODE = bytes[++ind];
            opt.EDNS0Version = bytes[++ind];
            opt.Z = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);

            opt.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            // The option data is skipped, not parsed.
            ind += opt.RDLENGTH;
        }

        private void GetCommonRecord(byte[] bytes, ref int ind, ResourceRecord r)
        {
            r.CLASS = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            r.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | (bytes[++ind] << 8) | bytes[++ind]);
            r.RDLENGTH = (UInt16)((bytes[++ind] << 8) | bytes[++ind]);
            // Only the fixed fields are read, and the RDATA bytes are skipped.
            ind += r.RDLENGTH;
        }
    }
}
