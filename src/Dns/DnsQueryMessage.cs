/*
 * Builds a DNS query that holds one question and writes it into a buffer the caller supplies, in
 * wire format. The constructor sets a header with ID 0, every flag clear and QDCOUNT 1, and adds a
 * single question of class 1 with the given name and type. BuildCommandMessage then writes the
 * 12-byte header, with each 16-bit value high byte first. After the header it writes each question
 * as length-prefixed labels, a zero byte, then QTYPE and QCLASS, and returns the number of bytes
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Pritatro.Common.Communication.Dns
{
    /// <summary>
    /// This is DNS query message class.
    /// </summary>
    public class DnsQueryMessage : DnsBaseMessage
    {
        /// <summary>
        /// Initializes a new instance of DnsQueryMessage class with query name and query type.
        /// </summary>
        /// <param name="queryType">the query name.</param>
        /// <param name="type">the query type.</param>
        public DnsQueryMessage(string queryType, UInt16 type)
        {
            this.Header = new Header();
            this.Header.ID = 0;       //must be all zero.
            this.Header.QR = 0;       //0, query message.
            this.Header.OPCODE = 0;   //0 query
            this.Header.AA = 0;       //Authoritative
            this.Header.TC = 0;       //TrunCation
            this.Header.RD = 0;       
            this.Header.RA = 0;       //0 Recursion not available.
            this.Header.Z = 0;
            this.Header.RCODE = 0;
            // This must equal the number of entries in Questions, because the builder writes this
            // count and loops over the list separately.
            this.Header.QDCOUNT = 1;  //1 question.
            this.Header.ANCOUNT = 0;
            this.Header.NSCOUNT = 0;
            this.Header.ARCOUNT = 0;
            this.Questions = new List<Question>();
            Question ques = new Question();
            ques.QNAME = queryType;
            ques.QTYPE = type;
            ques.QClass = 1;//Internet (IN);
            this.Questions.Add(ques);
        }

        /// <summary>
        /// Builds the command message.
        /// </summary>
        /// <param name="buffer">buffer, used to build bytes.</param>
        /// <returns>actual message length.</returns>
        public override int BuildCommandMessage(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // The stream wraps the caller's array and cannot grow, so a message longer than the
            // buffer makes WriteByte throw NotSupportedException; writing starts at index 0.
            var buildStream = new MemoryStream(buffer, 0, buffer.Length, true);

            try
            {
                // Example: ID 0x1234 is written as 0x12, then 0x34.
                buildStream.WriteByte((byte)((this.Header.ID & 0xFF00) >> 8)); //ID
                buildStream.WriteByte((byte)(this.Header.ID & 0xFF));

                // QR goes to bit 7, OPCODE to bits 3 to 6, AA to bit 2, TC to bit 1 and RD to bit
                // 0; values are ORed in without masks, so a field value out of range spills into
                // its neighbours.
                Byte flag = 0;
                flag = (byte)(flag | (this.Header.QR << 7));
                flag = (byte)(flag | (this.Header.OPCODE << 3));
                flag = (byte)(flag | (this.Header.AA << 2));
                flag = (byte)(flag | (this.Header.TC << 1));
                flag = (byte)(flag | this.Header.RD);
                buildStream.WriteByte(flag);

                flag = 0;
                // RA goes to bit 7, Z to bits 4 to 6 and RCODE to bits 0 to 3, again unmasked.
                flag = (byte)(flag | (this.Header.RA << 7));
                flag = (byte)(flag | (this.Header.Z << 4));
                flag = (byte)(flag | this.Header.RCODE);
                buildStream.WriteByte(flag);

                buildStream.WriteByte((byte)((this.Header.QDCOUNT & 0xFF00) >> 8)); //QDCOUNT
                buildStream.WriteByte((byte)(this.Header.QDCOUNT & 0xFF));
                buildStream.WriteByte((byte)((this.Header.ANCOUNT & 0xFF00) >> 8));
                buildStream.WriteByte((byte)(this.Header.ANCOUNT & 0xFF));
                buildStream.WriteByte((byte)((this.Header.NSCOUNT & 0xFF00) >> 8));
                buildStream.WriteByte((byte)(this.Header.NSCOUNT & 0xFF));
                buildStream.WriteByte((byte)((this.Header.ARCOUNT & 0xFF00) >> 8));
                buildStream.WriteByte((byte)(this.Header.ARCOUNT & 0xFF));

                foreach (Question q in Questions)
                {
                    // Example: "a.bc" becomes 01 'a' 02 'b' 'c' 00; empty labels from doubled or
                    // trailing dots are dropped.
                    string[] parts = q.QNAME.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string s in parts)
                    {
                        // Non-ASCII characters encode as '?', and a label over 255 bytes gets a
                        // length byte cut down by the cast.
                        byte[] sb = Encoding.ASCII.GetBytes(s);
                        buildStream.WriteByte((byte)sb.Length);
                        for (int index = 0; index < sb.Length; index++)
                        {
                            buildStream.WriteByte(sb[index]);
                        }
                    }
                    // The zero byte ends the name, so an empty name is written as this single
                    // byte.
                    buildStream.WriteByte(0);

                    buildStream.WriteByte((byte)((q.QTYPE & 0xFF00) >> 8));
                    buildStream.WriteByte((byte)(q.QTYPE & 0xFF));
                    buildStream.WriteByte((byte)((q.QClass & 0xFF00) >> 8));
                    buildStream.WriteByte((byte)(q.QClass & 0xFF));
                }
                // Position counts the bytes written: 12 for the header, plus each question's name
                // and 4 bytes of type and class; "a.bc" gives 12 + 6 + 4 = 22.
                return (int)buildStream.Position;
            }
            catch (NotSupportedException nse)
            {
                throw nse;
            }
            finally
            {
                if (buildStream != null)
                {
                    // Disposing the stream leaves the written bytes in the caller's buffer.
                    buildStream.Dispose();
                }
            }
        }

        /// <summary>
        /// decodes the reply
        /// </summary>
        /// <param name="replyBuffer">the reply buffer</param>
        /// <param name="offset">the reply offset.</param>
        /// <param name="length">the reply length.</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            throw new NotImplementedException();
        }
    }
}
