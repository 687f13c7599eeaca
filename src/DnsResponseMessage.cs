/*
 * Encodes and decodes DNS messages held in raw byte arrays. BuildCommandMessage writes the header
 * and question section into a caller's buffer, most significant byte first. DecodeReplyMessage
 * reads the header through CheckReplyHeader, then DecodeBytes walks the question, answer,
 * authority and additional sections in wire order, passing one offset by reference through
 * ResolveQuestionRecord and ResolveResourceRecord. ResolveResourceRecord picks a reader from the
 * record TYPE and files the result through AddToList into Answers, Authorities or Additionals,
 * which the typed list properties later filter. Names, including compression pointers, are read by
 * GetStringIncludingPointer.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace Pritatro.Common.Communication
{
    public class DnsResponseMessage : DnsBaseMessage
    {
        /// <summary>
        /// Builds a new list on every read: matching answers first, then matching additionals, each
        /// in decode order; authority records are never included.
        /// </summary>
        public List<RecordPTR> PTRS
        {
            get
            {
                var list = new List<RecordPTR>();

                // The Where filter uses `is`, so the cast done by the foreach variable cannot
                // fail.
                foreach (RecordPTR m in Answers.Where(m => m is RecordPTR))
                {
                    list.Add(m);
                }

                foreach (RecordPTR m in Additionals.Where(m => m is RecordPTR))
                {
                    list.Add(m);
                }

                return list;
            }
        }

        /// <summary>
        /// Same pattern as PTRS, for TXT records.
        /// </summary>
        public List<RecordTXT> TXTS
        {
            get
            {
                var list = new List<RecordTXT>();

                foreach (RecordTXT m in Answers.Where(m => m is RecordTXT))
                {
                    list.Add(m);
                }

                foreach (RecordTXT m in Additionals.Where(m => m is RecordTXT))
                {
                    list.Add(m);
                }

                return list;
            }
        }

        /// <summary>
        /// Same pattern as PTRS, for A records; AAAA records are a different type and are not
        /// included.
        /// </summary>
        public List<RecordA> AS
        {
            get
            {
                var list = new List<RecordA>();

                foreach (RecordA m in Answers.Where(m => m is RecordA))
                {
                    list.Add(m);
                }

                foreach (RecordA m in Additionals.Where(m => m is RecordA))
                {
                    list.Add(m);
                }

                return list;
            }
        }

        /// <summary>
        /// Same pattern as PTRS, for SRV records.
        /// </summary>
        public List<RecordSRV> SRVS
        {
            get
            {
                var list = new List<RecordSRV>();

                foreach (RecordSRV m in Answers.Where(m => m is RecordSRV))
                {
                    list.Add(m);
                }

                foreach (RecordSRV m in Additionals.Where(m => m is RecordSRV))
                {
                    list.Add(m);
                }

                return list;
            }
        }

        public DnsResponseMessage()
        {

            // All five collections start empty and non-null, so later Add calls during decoding or
            // GenerateBoardcastMessage need no null checks.
            Header = new Header();
            Questions = new List<Question>();
            Answers = new List<ResourceRecord>();
            Authorities = new List<ResourceRecord>();
            Additionals = new List<ResourceRecord>();

        }

        /// <summary>
        /// Appends a PTR, an SRV and a TXT record to Answers and an A record to Additionals on this
        /// instance, and returns 0 without writing into sendBuffer. The lists are not cleared
        /// first, so a second call adds a second set of records.
        /// </summary>
        public int GenerateBoardcastMessage(byte[] sendBuffer, string serialNum, string modelNum)
        {
            var ptr = new RecordPTR();
            ptr.NAME = "_otap._tcp.local";
            ptr.TYPE = 12;
            ptr.CLASS = 1;
            ptr.TTL = 120;
            ptr.RDLENGTH = 44;
            ptr.RDATA = Encoding.ASCII.GetBytes("GARLEVIK_2a30010864605700._otap._tcp.local");
            Answers.Add(ptr);

            // The SRV, TXT and A records are added with only their default field values.
            var srv = new RecordSRV();

            Answers.Add(srv);

            var txt = new RecordTXT();
            Answers.Add(txt);

            var a = new RecordA();
            Additionals.Add(a);

            return 0;
        }

        /// <summary>
        /// Only the header and question section are serialized; the three record lists are not
        /// written. The count fields come straight from Header, so QDCOUNT must match
        /// Questions.Count for a reader to parse the result. The MemoryStream wraps the caller's
        /// array without copying, and a fixed-size MemoryStream cannot grow, so a buffer that is
        /// too small makes WriteByte throw NotSupportedException.
        /// </summary>
        public override int BuildCommandMessage(byte[] sendBuffer)
        {
            int ret = 0;
            if (sendBuffer == null)
            {
                throw new ArgumentNullException("sendBuffer", "buffer");
            }

            var stream = new MemoryStream(sendBuffer, 0, sendBuffer.Length, true);

            // Header Section of Query
            // First 2 bytes is ID

            stream.WriteByte((byte)((Header.ID & 0xff00) >> 8));
            // High byte first: ID 0x1234 is written as 0x12 then 0x34.
            stream.WriteByte((byte)(Header.ID & 0x00ff));

            // Second 2 bytes consist of several sections
            // Set QR, OPCODE, AA, TC, RD to 1 bit size

            byte data = 0x00;
            // Each field is expected to hold its bare value (QR, AA, TC, RD 0 or 1; OPCODE 0 to
            // 15). The shifts place them at bit 7, bits 6 to 3, bit 2, bit 1 and bit 0; for
            // example QR=1, OPCODE=0 and RD=1 give 0x81. Larger values spill into neighbouring
            // bits.
            data |= (byte)(Header.QR << 7);
            data |= (byte)(Header.OPCODE << 3);
            data |= (byte)(Header.AA << 2);
            data |= (byte)(Header.TC << 1);
            data |= (byte)(Header.RD);
            stream.WriteByte(data);

            // Next set RA to 1 bit size, Z to 3 bits, RCODE to 4 bits

            data = 0x00;
            // RA goes to bit 7, Z to bits 6 to 4, RCODE to bits 3 to 0; RA=1 with RCODE=3 gives
            // 0x83.
            data |= (byte)(Header.RA << 7);
            data |= (byte)(Header.Z << 4);
            data |= (byte)(Header.RCODE);
            stream.WriteByte(data);

            // Next 2 bytes set Resource Records Counts

            stream.WriteByte((byte)((Header.QDCOUNT & 0xff00) >> 8));
            // Each count is two bytes, high byte first, in the order QD, AN, NS, AR.
            stream.WriteByte((byte)(Header.QDCOUNT & 0x00ff));

            stream.WriteByte((byte)((Header.ANCOUNT & 0xff00) >> 8));
            stream.WriteByte((byte)(Header.ANCOUNT & 0x00ff));

            stream.WriteByte((byte)((Header.NSCOUNT & 0xff00) >> 8));
            stream.WriteByte((byte)(Header.NSCOUNT & 0x00ff));

            stream.WriteByte((byte)((Header.ARCOUNT & 0xff00) >> 8));
            stream.WriteByte((byte)(Header.ARCOUNT & 0x00ff));

            // Question Section

            foreach (Question question in Questions)
            {
                // Write QNAME as a sequence of length-prefixed labels
                string[] splitDomainName = question.QNAME.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                // Each label becomes a length byte followed by its ASCII bytes, so "a.local" is
                // written as 01 'a' 05 'local'. RemoveEmptyEntries drops empty pieces from a
                // trailing or doubled dot, which would otherwise write a zero length byte and end
                // the name early.
                for (int i = 0; i < splitDomainName.Length; i++)
                {
                    string name = splitDomainName[i];

                    byte[] nameContent = Encoding.ASCII.GetBytes(name);
                    stream.WriteByte((byte)(nameContent.Length));

                    for (int j = 0; j < nameContent.Length; j++)
                    {
                        stream.WriteByte(nameContent[j]);
                    }
                }

                // The zero-length root label terminates QNAME.
                stream.WriteByte((byte)0);

                stream.WriteByte((byte)((question.QTYPE & 0xff00) >> 8));
                stream.WriteByte((byte)(question.QTYPE & 0x00ff));

                stream.WriteByte((byte)((question.QClass & 0xff00) >> 8));
                stream.WriteByte((byte)(question.QClass & 0x00ff));
            }

            // The stream started at index 0, so its position after the last write equals the
            // number of bytes written.
            ret = (int)stream.Position;
            if (stream != null) stream.Dispose();

            return ret;
        }

        /// <summary>
        /// Buffers shorter than DNS_BODY_START_INDEX return with nothing decoded. Decoded records
        /// are appended to the existing lists and the Header values are overwritten, so decoding
        /// twice into one instance accumulates records.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {

            if (replyBuffer == null)
            {
                throw new ArgumentNullException("replyBuffer", "buffer");
            }

            if (replyBuffer.Length < DnsConfigConstants.DNS_BODY_START_INDEX)
            {
                return;
            }

            CheckReplyHeader(replyBuffer);

            // Parsing of the body begins at DNS_BODY_START_INDEX rather than at the offset
            // argument.
            DecodeBytes(replyBuffer, DnsConfigConstants.DNS_BODY_START_INDEX, length);
        }

        /// <summary>
        /// The header counts decide how many records each section holds. The shared offset moves
        /// past every record, so each record starts where the previous one ended; the section order
        /// here must match the wire order.
        /// </summary>
        void DecodeBytes(byte[] buffer, int offset, int length)
        {

            // Decode Question Section

            for (int i = 0; i < Header.QDCOUNT; i++)
            {
                ResolveQuestionRecord(buffer, ref offset);
            }

            // Decode Answer Section

            for (int i = 0; i < Header.ANCOUNT; i++)
            {
                // The third argument selects the destination list in AddToList: 0 for Answers, 1
                // for Authorities, 2 for Additionals.
                ResolveResourceRecord(buffer, ref offset, 0);
            }

            // Decode Nameserver Section

            for (int i = 0; i < Header.NSCOUNT; i++)
            {
                ResolveResourceRecord(buffer, ref offset, 1);
            }

            // Decode Additional Records Section

            for (int i = 0; i < Header.ARCOUNT; i++)
            {
                ResolveResourceRecord(buffer, ref offset, 2);
            }
        }

        /// <summary>
        /// Flags are masked but not shifted, so each keeps its bit position: a third byte of 0x84
        /// stores QR=0x80 and AA=0x04, and OPCODE holds its value times 8. BuildCommandMessage
        /// expects bare values, so these fields need shifting before being written back.
        /// </summary>
        void CheckReplyHeader(byte[] buffer)
        {
            // First two octets are ID number

            Header.ID = (ushort)((buffer[0] << 8) | buffer[1]);

            // Decode rest of the octets

            Header.QR = (byte)(buffer[2] & 0x80);
            Header.OPCODE = (byte)(buffer[2] & 0x78);
            Header.AA = (byte)(buffer[2] & 0x04);
            Header.TC = (byte)(buffer[2] & 0x02);
            Header.RD = (byte)(buffer[2] & 0x01);

            Header.RA = (byte)(buffer[3] & 0x80);
            Header.Z = (byte)(buffer[3] & 0x70);
            Header.RCODE = (byte)(buffer[3] & 0x0F);

            // Each count is rebuilt big-endian: bytes 0x00 0x02 give 2.
            Header.QDCOUNT = (ushort)((buffer[4] << 8) | buffer[5]);
            Header.ANCOUNT = (ushort)((buffer[6] << 8) | buffer[7]);
            Header.NSCOUNT = (ushort)((buffer[8] << 8) | buffer[9]);
            Header.ARCOUNT = (ushort)((buffer[10] << 8) | buffer[11]);
        }

        /// <summary>
        /// Reads a name label by label from ind, joining labels with dots, and stops at a zero
        /// byte, at the end of the buffer or after following one pointer. A pointer may only target
        /// an offset below this call's start, so each recursive call starts strictly lower and the
        /// recursion cannot loop. Malformed input returns the text read so far instead of throwing.
        /// </summary>
        String GetStringIncludingPointer(byte[] bytes, int ind)
        {
            String retString = "";
            int start = ind;

            while (ind >= 0 && ind < bytes.Length && bytes[ind] != 0)
            {
                // Handle pointer
                // A pointer must refer to a name that starts before this one.

                if ((bytes[ind] & 0xC0) == 0xC0)
                {
                    if (ind + 1 >= bytes.Length)
                    {
                        break;
                    }

                    // Only the low four bits of the first pointer byte join the second byte, so
                    // offsets up to 0x0FFF can be reached; C0 0C gives target 12.
                    int tmp = ((bytes[ind] & 0x0F) << 8);
                    int accu = System.Convert.ToInt32(bytes[++ind]);
                    int target = tmp + accu;

                    // A target at or after the start would allow a pointer cycle, so the name ends
                    // here.
                    if (target >= start)
                    {
                        break;
                    }

                    String sTmp = GetStringIncludingPointer(bytes, target);

                    if (retString.Length > 0)
                    {
                        retString += ".";
                    }

                    retString += sTmp;

                    // A pointer always ends a name, so nothing after it in this name is read.
                    break;
                }

                // Normal names
                // Enum could work better here, but this is the protocol specified way it goes.
                byte len = bytes[ind];

                // The label's bytes must lie inside the buffer: with a buffer of length 10, ind 5
                // and len 4, the last byte read is index 9, which passes.
                if (ind + len >= bytes.Length)
                {
                    break;
                }

                byte[] bName = new byte[len];

                for (int x = 0; x < len; x++)
                {
                    bName[x] = bytes[++ind];
                }

                if (retString.Length > 0)
                {
                    retString += ".";
                }

                retString += Encoding.ASCII.GetString(bName);

                // Moves from the label's last byte to the next length byte.
                ind++;
            }

            return retString;
        }

        /// <summary>
        /// Reads QNAME, QTYPE and QClass and leaves ind on the first byte of the next record. After
        /// the name, ind rests on the terminating zero or on the second pointer byte, so the
        /// pre-increments read the four bytes that follow. For example, 01 61 00 00 01 00 01 at
        /// offset 12 gives QNAME "a", QTYPE 1, QClass 1, with ind ending at 19.
        /// </summary>
        void ResolveQuestionRecord(byte[] bytes, ref int ind)
        {
            String sNameTmp = "";

            // A name that starts with a pointer is read entirely from the pointer's target.
            if ((bytes[ind] & 0xC0) == 0xC0)
            {
                int tmp = ((bytes[ind] & 0x0F) << 8);
                int accu = System.Convert.ToInt32(bytes[++ind]);
                String sTmp = GetStringIncludingPointer(bytes, tmp + accu);

                if (sNameTmp.Length > 0)
                {
                    sNameTmp += ".";
                }

                sNameTmp += sTmp;
            }
            else
            {
                while (bytes[ind] != 0 && ind < bytes.Length)
                {
                    // Handle pointer

                    if ((bytes[ind] & 0xC0) == 0xC0)
                    {
                        int tmp = ((bytes[ind] & 0x0F) << 8);
                        int accu = System.Convert.ToInt32(bytes[++ind]);
                        String sTmp = GetStringIncludingPointer(bytes, tmp + accu);

                        if (sNameTmp.Length > 0)
                        {
                            sNameTmp += ".";
                        }

                        sNameTmp += sTmp;

                        break;
                    }

                    // Normal names
                    // Enum could work better here, but this is the protocol specified way it goes.

                    byte len = bytes[ind];
                    byte[] bName = new byte[len];

                    for (int x = 0; x < len; x++)
                    {
                        bName[x] = bytes[++ind];
                    }

                    if (sNameTmp.Length > 0)
                    {
                        sNameTmp += ".";
                    }

                    sNameTmp += Encoding.ASCII.GetString(bName);

                    ind++;
                }
            }

            // QTYPE and QClass are each two bytes, high byte first.
            Question question = new Question();
            question.QNAME = sNameTmp;
            question.QTYPE = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            question.QClass = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            ind++;

            Questions.Add(question);
        }

        /// <summary>
        /// Any recordType other than 0, 1 or 2 drops the record without adding it anywhere.
        /// </summary>
        void AddToList(ResourceRecord record, int recordType)
        {
            switch (recordType)
            {
                case 0:
                    Answers.Add(record); break;
                case 1:
                    Authorities.Add(record); break;
                case 2:
                    Additionals.Add(record); break;
            }
        }

        /// <summary>
        /// Virtual so that a subclass can replace record parsing entirely. The name is read as in
        /// ResolveQuestionRecord, except that a first byte of zero (the root name) leaves ind on
        /// that byte. Each per-type reader continues from ind with pre-increments and leaves ind on
        /// the record's last byte, so the final increment moves to the next record.
        /// </summary>
        protected virtual void ResolveResourceRecord(byte[] bytes, ref int ind, int recordType)
        {
            String NAME = "";

            if (bytes[ind] != 0)
            {
                if ((bytes[ind] & 0xC0) == 0xC0)
                {
                    int tmp = ((bytes[ind] & 0x0F) << 8);
                    int accu = System.Convert.ToInt32(bytes[++ind]);
                    String temp = GetStringIncludingPointer(bytes, tmp + accu);

                    if (NAME.Length > 0)
                    {
                        NAME += ".";
                    }

                    NAME += temp;
                }
                else
                {
                    while (bytes[ind] != 0 && ind < bytes.Length)
                    {
                        // Handle pointer

                        if ((bytes[ind] & 0xC0) == 0xC0)
                        {
                            int tmp = ((bytes[ind] & 0x0F) << 8);
                            int accu = System.Convert.ToInt32(bytes[++ind]);
                            String temp = GetStringIncludingPointer(bytes, tmp + accu);

                            if (NAME.Length > 0)
                            {
                                NAME += ".";
                            }

                            NAME += temp;

                            break;
                        }
                        else
                        {
                            // Normal names
                            // Enum could work better here, but this is the protocol specified way it goes.

                            byte len = bytes[ind];
                            byte[] bName = new byte[len];

                            for (int x = 0; x < len; x++)
                            {
                                bName[x] = bytes[++ind];
                            }

                            if (NAME.Length > 0)
                            {
                                NAME += ".";
                            }

                            NAME += Encoding.ASCII.GetString(bName);
                        }
                        ind++;
                    }

                }
            }

            // TYPE is the two bytes right after the name terminator or pointer.
            UInt16 TYPE = (ushort)(bytes[++ind] << 8 | bytes[++ind]);

            // 1 - A - 32 bit internet addr
            // 12 - PTR 
            // 16 - Text 
            // 28 - AAAA - IPV6 - 128 bit internet addr
            // 33 - SRV 
            // 41 - OPT  - EDNS(0)
            switch (TYPE)
            {
                case 1:
                    {
                        var record = new RecordA();
                        record.NAME = NAME;
                        record.TYPE = TYPE;

                        GetARecord(bytes, ref ind, record);
                        AddToList(record, recordType);
                    }
                    break;

                case 12:
                    {
                        var ptr = new RecordPTR();
                        ptr.NAME = NAME;
                        ptr.TYPE = TYPE;

                        GetPTRRecord(bytes, ref ind, ptr);
                        AddToList(ptr, recordType);

                    }
                    break;

                case 16:
                    {
                        var txt = new RecordTXT();
                        txt.NAME = NAME;
                        txt.TYPE = TYPE;

                        GetTXTRecord(bytes, ref ind, txt);
                        AddToList(txt, recordType);
                    }
                    break;

                case 28:
                    {
                        var aaaa = new RecordAAA();
                        aaaa.NAME = NAME;
                        aaaa.TYPE = TYPE;

                        GetAAARecord(bytes, ref ind, aaaa);
                        AddToList(aaaa, recordType);
                    }
                    break;

                case 33:
                    {
                        var srv = new RecordSRV();
                        srv.NAME = NAME;
                        srv.TYPE = TYPE;

                        GetSRVRecord(bytes, ref ind, srv);
                        AddToList(srv, recordType);
                    }
                    break;

                case 41:
                    {
                        var opt = new RecordOPT();
                        opt.NAME = NAME;
                        opt.TYPE = TYPE;

                        GetOPTRecord(bytes, ref ind, opt);
                        AddToList(opt, recordType);
                    }
                    break;


                // Unknown types keep only their fixed fields, and their RDATA is skipped.
                default:
                    {
                        var rec = new ResourceRecord();
                        rec.NAME = NAME;
                        rec.TYPE = TYPE;

                        GetCommonRecord(bytes, ref ind, rec);
                        AddToList(rec, recordType);
                    }
                    break;

            }

            ind++;
        }

        /// <summary>
        /// The domain name is read from the first RDATA byte, but ind advances by RDLENGTH whatever
        /// encoding the name used, so a compressed name is still skipped by its full length. A
        /// pointer inside RDATA must target an offset before that first byte.
        /// </summary>
        void GetPTRRecord(byte[] bytes, ref int ind, RecordPTR ptr)
        {
            ptr.CLASS = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            ptr.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | ((bytes[++ind]) << 8) | (bytes[++ind]));
            ptr.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            String name = GetStringIncludingPointer(bytes, ind + 1);

            ptr.DomainName = name;

            ind = ind + ptr.RDLENGTH;
        }

        void GetARecord(byte[] bytes, ref int ind, RecordA a)
        {
            a.CLASS = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            a.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | ((bytes[++ind]) << 8) | (bytes[++ind]));
            a.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            byte[] address = new byte[a.RDLENGTH];

            for (int i = 0; i < a.RDLENGTH; i++)
            {
                address[i] = (byte)(bytes[ind + i + 1]);
            }

            IPAddress ip = new IPAddress(System.BitConverter.ToUInt32(address, 0));
            a.IP = ip.ToString();

            ind = ind + a.RDLENGTH;
        }

        /// <summary>
        /// RDATA is a run of length-prefixed strings. Each string is split on ';' and then '=', and
        /// only pieces with exactly one '=' are stored, so "k=v=w" is ignored. The counter i counts
        /// the string bytes through i += len plus the length byte through the loop's own increment:
        /// with RDLENGTH 8 and one string 07 "a=1;b=2", i reaches 7, then 8, and the loop ends.
        /// </summary>
        void GetTXTRecord(byte[] bytes, ref int ind, RecordTXT txt)
        {
            txt.CLASS = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            txt.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | ((bytes[++ind]) << 8) | (bytes[++ind]));
            txt.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            for (ushort i = 0; i < txt.RDLENGTH; i++)
            {
                ushort len = bytes[++ind];
                byte[] stx = new byte[len];

                i = (ushort)(i + len);

                for (int k = 0; k < len; k++)
                {
                    stx[k] = (byte)(bytes[ind + 1 + k]);
                }

                string text = Encoding.ASCII.GetString(stx);

                // Process
                string[] pairs = text.Split(';');

                for (int j = 0; j < pairs.Length; j++)
                {
                    string[] kv = pairs[j].Split('=');

                    if (kv.Length == 2)
                    {
                        txt.Txts.Add(kv[0], kv[1]);
                    }

                }



                // Moves ind from the length byte to the string's last character.
                ind = ind + len;
            }
        }

        /// <summary>
        /// IPAddress(byte[]) takes the bytes in network order, so a 16-byte RDATA becomes IPv6
        /// text. An RDATA shorter than four bytes makes the conversion before it throw.
        /// </summary>
        void GetAAARecord(byte[] bytes, ref int ind, RecordAAA aaa)
        {
            aaa.CLASS = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            aaa.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | ((bytes[++ind]) << 8) | (bytes[++ind]));
            aaa.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            byte[] address = new byte[aaa.RDLENGTH];

            for (int i = 0; i < aaa.RDLENGTH; i++)
            {
                address[i] = (byte)(bytes[ind + i + 1]);
            }

            UInt32 x = System.BitConverter.ToUInt32(address, 0);
            IPAddress ip = new IPAddress(address);
            aaa.IPV6 = ip.ToString();

            ind = ind + aaa.RDLENGTH;
        }

        /// <summary>
        /// Priority, weight and port are each two bytes, high byte first. Because those six bytes
        /// were already consumed, the final skip adds RDLENGTH minus 6. With RDLENGTH 20 the target
        /// name takes 14 bytes, and ind ends on its last byte.
        /// </summary>
        void GetSRVRecord(byte[] bytes, ref int ind, RecordSRV srv)
        {
            srv.CLASS = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            srv.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | ((bytes[++ind]) << 8) | (bytes[++ind]));
            srv.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            srv.Priority = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));
            srv.Weight = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));
            srv.Port = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            String name = GetStringIncludingPointer(bytes, ind + 1);

            srv.Target = name;

            ind = ind + srv.RDLENGTH - 6;
        }

        /// <summary>
        /// In an OPT record the CLASS position holds the UDP payload size and the TTL position
        /// holds the extended RCODE, the version and Z. ind+1 is the first of those bytes.
        /// CacheFlush keeps its masked bit (0x80 or 0), the payload size excludes that bit, and the
        /// option data is skipped by RDLENGTH without being parsed.
        /// </summary>
        void GetOPTRecord(byte[] bytes, ref int ind, RecordOPT opt)
        {
            /**
             *  AMC Flush bit
             *  If the "cache flush" bit is set to 1, it is an indication to the receiver that the record is a
            replacement for any previously received records with the same name, rrtype, and class.
             */
            opt.CacheFlush = (byte)(bytes[ind + 1] & 0x80);
            opt.UDPPayloadSize = (ushort)(((bytes[++ind]) & 0x7f) << 8 | (bytes[++ind]));

            opt.ExtendedRCODE = (byte)bytes[++ind];
            opt.EDNS0Version = (byte)bytes[++ind];
            opt.Z = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));
            opt.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));


            ind = ind + opt.RDLENGTH;
        }

        /// <summary>
        /// Reads the fixed fields and skips RDATA, leaving ind on its last byte.
        /// </summary>
        void GetCommonRecord(byte[] bytes, ref int ind, ResourceRecord r)
        {
            r.CLASS = (ushort)(bytes[++ind] << 8 | bytes[++ind]);
            r.TTL = (UInt32)((bytes[++ind] << 24) | (bytes[++ind] << 16) | ((bytes[++ind]) << 8) | (bytes[++ind]));
            r.RDLENGTH = (ushort)((bytes[++ind]) << 8 | (bytes[++ind]));

            ind = ind + r.RDLENGTH;
        }
    }
}
