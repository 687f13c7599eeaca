/*
 * Builds the wire form of a single-question DNS query. The constructor sets a header with ID 0,
 * every flag 0 and QDCOUNT 1, and one class-1 question for the given name and type.
 * BuildCommandMessage then writes the 12-byte header and each question, big-endian, into a buffer
 * the caller supplies, and returns the byte count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Pritatro.Common.Communication;

namespace Pritatro.Common.Communication
{
    public class DnsQueryMessage : DnsBaseMessage
    {
        /// <summary>
        /// queryType is the domain name being asked about, not a record type, and type is the
        /// numeric QTYPE. RD is left 0, so recursion is not requested.
        /// </summary>
        public DnsQueryMessage(String queryType, ushort type)
        {
            this.Header = new Header();
            this.Header.ID = 0x0;
            this.Header.QR = 0;
            this.Header.OPCODE = 0;
            this.Header.AA = 0;
            this.Header.TC = 0;
            this.Header.RD = 0;
            this.Header.RA = 0;
            this.Header.Z = 0;
            this.Header.RCODE = 0;
            // QDCOUNT is 1 to match the one question added below. It is not recalculated when
            // questions are added to Questions later, so the encoded header would then disagree
            // with the body.
            this.Header.QDCOUNT = 1;
            this.Header.ANCOUNT = 0;
            this.Header.NSCOUNT = 0;
            this.Header.ARCOUNT = 0;

            this.Questions = new List<Question>();
            Question query = new Question();
            query.QNAME = queryType;
            query.QTYPE = type;
            query.QClass = 1;
            this.Questions.Add(query);
        }

        /// <summary>
        /// Build Command Message
        /// </summary>
        /// <param name="buffer">Send Buffer</param>
        /// <returns>Send length</returns>
        public override int BuildCommandMessage(byte[] buffer)
        {
            // build the command
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            int length = -1;

            // The stream writes into the caller's buffer and cannot grow it. A buffer too short
            // for the header plus the encoded questions throws NotSupportedException on the write
            // that overruns it.
            using (MemoryStream stream = new MemoryStream(buffer, 0, buffer.Length, true))
            {
                //Header

                //ID
                stream.WriteByte((byte)((this.Header.ID & 0xFF00) >> 8));
                stream.WriteByte((byte)(this.Header.ID & 0x00FF));

                byte value = 0;
                //QR,Opcode,AA,TC,RD
                value = 0;
                // Packs the second header byte with QR at bit 7, OPCODE in bits 3 to 6, AA at bit
                // 2, TC at bit 1 and RD at bit 0. A value wider than its field spills into its
                // neighbour: OPCODE 16 sets bit 7.
                value = (byte)(value | (byte)(this.Header.QR << 7));
                value = (byte)(value | (byte)(this.Header.OPCODE << 3));
                value = (byte)(value | (byte)(this.Header.AA << 2));
                value = (byte)(value | (byte)(this.Header.TC << 1));
                value = (byte)(value | this.Header.RD);
                stream.WriteByte(value);

                //RA, Z, rcode
                value = 0;
                // Packs the third byte with RA at bit 7, Z in bits 4 to 6 and RCODE in bits 0 to
                // 3.
                value = (byte)(value | (byte)(this.Header.RA << 7));
                value = (byte)(value | (byte)(this.Header.Z << 4));
                value = (byte)(value | this.Header.RCODE);
                stream.WriteByte(value);

                //Counts
                //qdcount
                stream.WriteByte((byte)((this.Header.QDCOUNT & 0xFF00) >> 8));
                stream.WriteByte((byte)(this.Header.QDCOUNT & 0x00FF));

                //Ancount
                stream.WriteByte((byte)((this.Header.ANCOUNT & 0xFF00) >> 8));
                stream.WriteByte((byte)(this.Header.ANCOUNT & 0x00FF));

                //nscount
                stream.WriteByte((byte)((this.Header.NSCOUNT & 0xFF00) >> 8));
                stream.WriteByte((byte)(this.Header.NSCOUNT & 0x00FF));

                //arcount
                stream.WriteByte((byte)((this.Header.ARCOUNT & 0xFF00) >> 8));
                stream.WriteByte((byte)(this.Header.ARCOUNT & 0x00FF));


                // Questions
                foreach (Question q in this.Questions)
                {

                    // variable length array of labels
                    string[] fieldStr = q.QNAME.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                    // Example: "a.bc" becomes 01 'a' 02 'b' 'c' 00. Empty labels from a trailing dot
                    // or "" are dropped, so only the terminator ends the name.
                    for (int j = 0; j < fieldStr.Length; j++)
                    {
                        string element = fieldStr[j];
                        // Labels are encoded as ASCII, so any non-ASCII character is written as
                        // '?' (0x3F).
                        byte[] elementBytes = System.Text.Encoding.ASCII.GetBytes(element);

                        // total bytes
                        stream.WriteByte((byte)elementBytes.Length);

                        for (int i = 0; i < elementBytes.Length; i++)
                        {
                            stream.WriteByte(elementBytes[i]);
                        }
                    }

                    // zero terminator
                    stream.WriteByte(0);

                    // QTYPE
                    stream.WriteByte((byte)((q.QTYPE & 0xFF00) >> 8));
                    stream.WriteByte((byte)(q.QTYPE & 0x00FF));

                    // QCLASS
                    stream.WriteByte((byte)((q.QClass & 0xFF00) >> 8));
                    stream.WriteByte((byte)(q.QClass & 0x00FF));
                }

                // The stream starts at offset 0, so its position is the number of bytes written.
                // One question "a.bc" gives 12 + 6 + 4 = 22 bytes.
                length = (int)stream.Position;
            }

            return length;
        }

        /// <summary>
        /// A query has no reply of its own: answers arrive as DnsResponseMessage.
        /// </summary>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            // This throws for every input, so code that decodes replies must not be handed a
            // DnsQueryMessage.
            throw new NotImplementedException();
        }
    }
}
