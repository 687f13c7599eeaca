using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    ///  common functions and constant used in RCMP
    /// </summary>
    internal static class RcmpCommon
    {
        /// <summary>
        /// The bytes of basic RCMP header are always comprised of having length of 3 byes
        /// </summary>
        public static int RcmpBasicReplyHeaderSize { get { return 3; } }

        /// <summary>
        /// The response opcode flag
        /// </summary>
        public static ushort RcmpReplyOpcodeFlag { get { return 0x8000; } }

        /// <summary>
        /// The opcode flag of the replies to the security commands (radio key, unlock): the
        /// response flag with the fatal bit 0x4000 set.
        /// </summary>
        public static ushort RcmpFatalReplyOpcodeFlag { get { return 0xC000; } }

        /// <summary>
        /// CheckReplyHeader first checks the reply buffer the expectation of validity
        /// It then get the response header and compare with the expected
        /// header. If it is the same, it returns the reply result code.
        /// </summary>
        /// <param name="buffer">byte array of data</param>
        /// <param name="offset">offset</param>
        /// <param name="expectedReplyOpcode">expected header</param>
        /// <returns>result</returns>
        public static RcmpReplyResult CheckReplyHeader(byte[] buffer, int offset, ushort expectedReplyOpcode)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // At least 3 bytes are needed for the opcode and the result. The offset is not checked
            // against the buffer bounds.
            if (buffer.Length - offset < RcmpBasicReplyHeaderSize)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.MessageTooShort);
            }
            // The opcode is big-endian: the high byte comes first.
            ushort replyOpcode = (ushort)((buffer[offset] * 256) + buffer[offset + 1]);
           
            if (replyOpcode != expectedReplyOpcode)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.UnexpectedOpcode);
            }
            // Returns the response code  
            return (RcmpReplyResult)buffer[offset + 2];
        }

        /// <summary>
        /// A list of object filled in by DecodeBytes. The
        /// object's type is used as a guide to parce the byte array.
        /// For example, byte object is set to 0, the content is overwritten by byte bytes in byte array.
        /// If the object is ushortObj, uintObj or byteArrayObj, it overwrite as go along with the types.
        /// </summary>
        public static readonly object ushortObj = (ushort)0;

        public static readonly object byteObj = (byte)0;

        public static readonly object byteArrayObj = new byte[0];

        public static readonly object uintObj = (uint)0;

        /// <summary>
        /// Takes a byte array and acts a binary reader since full binary readers are not available in the CF framework.
        /// Overwrites the data in the start and lenght of the list's type into object.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="start">starting position of memory stream</param>
        /// <param name="length">length</param>
        /// <param name="list">link list</param>
        public static void DecodeBytes(byte[] buffer, int start, int length, object[] list)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            // A negative length or a range past the buffer makes the MemoryStream constructor
            // throw ArgumentException or ArgumentOutOfRangeException.
            using (MemoryStream memStream = new MemoryStream(buffer, start, length, false))
            {
                for (int i = 0; i < list.Length; i++)
                {
                    if (list[i] is byte)
                    {
                        list[i] = ReadByte(memStream);
                    }
                    else if (list[i] is ushort)
                    {
                        // C# evaluates operands left to right, so the first byte read is the high
                        // byte.
                        list[i] = (ushort)((ReadByte(memStream) * 256) + ReadByte(memStream));
                    }
                    else if (list[i] is uint)
                    {
                        list[i] = (uint)((ReadByte(memStream) * 16777216)
                                        + (ReadByte(memStream) * 65536)
                                        + (ReadByte(memStream) * 256)
                                        + ReadByte(memStream));
                    }
                    else if (list[i] is string)
                    {
                        StringBuilder sbReply = new StringBuilder();
                        int ch = memStream.ReadByte();
                        while (ch > 0)
                        {
                            sbReply.Append((char)ch);
                            ch = memStream.ReadByte();
                        }
                        list[i] = sbReply.ToString();
                    }
                    else if (list[i] is byte[])
                    {
                        byte[] bytes = list[i] as byte[];
                        // Only an empty array takes everything that remains. A non-empty array is
                        // filled in place and sets the exact field width.
                        if (bytes.Length == 0)
                        {
                            list[i] = bytes = new byte[memStream.Length - memStream.Position];
                        }
                        if (memStream.Read(bytes, 0, bytes.Length) != bytes.Length)
                        {
                            throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.MessageTooShort);
                        }
                    }
                    else
                    {
                        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unsupported type: {0}", list[i].GetType().FullName));
                    }
                }
            }

        }

        /// <summary>
        /// Takes a list of objects and acts a binary writer
        /// since full binary writers are not available in the CF framework.
        /// Writes each object of the list into the buffer according to its type.
        /// </summary>
        /// <param name="buffer">buffer to be written to</param>
        /// <param name="offset">where to start writing to the buffer</param>
        /// <param name="list">link list</param>
        /// <returns>number of bytes written</returns>
        public static int ConstructBytes(byte[] buffer, int offset, params object[] list)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            // A fixed-size stream over the caller's buffer cannot grow, so writing past its end
            // throws NotSupportedException, which is caught below.
            MemoryStream byteEncoded = new MemoryStream(buffer, offset, buffer.Length - offset, true);
            try
            {
                foreach (object obj in list)
                {
                    if (obj is byte)
                    {
                        byteEncoded.WriteByte((byte)obj);
                    }
                    else if (obj is ushort)
                    {
                        ushort temp = (ushort)obj;
                        byteEncoded.WriteByte((byte)((temp >> 8) & 0xFF));
                        byteEncoded.WriteByte((byte)(temp & 0xFF));
                    }
                    else if (obj is uint)
                    {
                        uint temp = (uint)obj;
                        byteEncoded.WriteByte((byte)((temp >> 24) & 0xFF));
                        byteEncoded.WriteByte((byte)((temp >> 16) & 0xFF));
                        byteEncoded.WriteByte((byte)((temp >> 8) & 0xFF));
                        byteEncoded.WriteByte((byte)((temp) & 0xFF));
                    }
                    else if (obj is string)
                    {
                        byte[] temp = Encoding.ASCII.GetBytes(obj.ToString());
                        byteEncoded.Write(temp, 0, temp.Length);
                        byteEncoded.WriteByte((byte)0);
                    }
                    else if (obj is char[])
                    {
                        byte[] temp = Encoding.ASCII.GetBytes((char[])obj);
                        byteEncoded.Write(temp, 0, temp.Length);
                    }
                    else if (obj is byte[])
                    {
                        byte[] temp = (byte[])obj;
                        byteEncoded.Write(temp, 0, temp.Length);
                    }
                    else
                    {
                        throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unsupported type: {0}", obj.GetType().FullName));
                    }
                }
                // The position counts from offset, so this is the number of bytes written, not an
                // absolute index.
                return (int)byteEncoded.Position;
            }
            catch (NotSupportedException ex)
            {
                // this happens when the data does not fit into the buffer.
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.BufferTooSmall, ex);
            }
            finally
            {
                if (byteEncoded != null)
                    byteEncoded.Dispose();
            }
        }

        /// <summary>
        /// Encodes a string into an array of 2 byte chars starting at the provided start position. 
        /// Little-endian unicode is used by default, big-endian (Network) unicode when bigEndian is set.
        /// Where "Network (Big-Endian) character array" means the high byte precedes the low byte.
        /// Bytes are written starting at the position provided by start in buffer.
        /// Returns the number of bytes that are written to buffer.
        /// </summary>
        /// <param name="ucs2String">Unicode 2 string</param>
        /// <param name="buffer">buffer to be written to</param>
        /// <param name="start">start position to write this string from</param>
        /// <param name="bigEndian">big endian unicode</param>
        /// <returns>offset</returns>
        public static int ConstructUCS2StringToBytes(string ucs2String, byte[] buffer, int start, bool bigEndian = false)
        {
            try
            {
                byte[] writeValue = !bigEndian ? Encoding.Unicode.GetBytes(ucs2String) : Encoding.BigEndianUnicode.GetBytes(ucs2String);
                if (buffer.Length < (start + writeValue.Length))
                {
                    throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.OutOfRange);
                }
                Buffer.BlockCopy(writeValue, 0, buffer, start, writeValue.Length);

                return writeValue.Length;
            }
            catch (ArgumentNullException ex)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullReference, ex);
            }
        }

        /// <summary>
        /// Construct a byte array from a hex string expression, two characters per byte. ex: "12345A" will become a byte array
        /// containing 0x12, 0x34, 0x5A
        /// </summary>
        /// <param name="bchString">string to encode</param>
        /// <param name="buffer">buffer to write bytes to</param>
        /// <returns>length of buffer needed</returns>
        public static int ConstructBCHStringToBytes(string bchString, ref byte[] buffer)
        {
            try
            {
                // An odd length is rejected before allocation, so the caller's buffer is left
                // unchanged.
                if ((bchString.Length % 2) != 0)
                {
                    throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.OutOfRange);
                }

                buffer = new byte[bchString.Length / 2];
                for (int i = 0; i < buffer.Length; i++)
                {
                    string twoE = bchString.Substring(i * 2, 2);
                    // A non-hex pair throws FormatException, which is not wrapped.
                    buffer[i] = byte.Parse(twoE, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return buffer.Length;
            }
            catch (ArgumentNullException ex)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullReference, ex);
            }
        }

        /// <summary>
        /// Takes a byte array acts an unicode converter to convert to string
        /// all the trailling 0 will be trimmed
        /// since full binary readers are not available in the CF framework.
        /// </summary>
        /// <param name="buffer">bytes to be converted</param>
        /// <param name="start">start position of the bytes</param>
        /// <param name="length">length of bytes array</param>
        /// <returns>string</returns>
        public static string DecodeBytesToUCS2String(byte[] buffer, int start, int length)
        {
            try
            {
                // Decoding is always big-endian, unlike the little-endian default of
                // ConstructUCS2StringToBytes.
                return Encoding.BigEndianUnicode.GetString(buffer, start, length).TrimEnd('\0');
            }
            catch (ArgumentNullException ex)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullReference, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.OutOfRange, ex);
            }
            catch (ArithmeticException ex)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.Arithmetic, ex);
            }
        }

        /// <summary>
        /// Takes a byte array and acts a uint32 converter
        /// </summary>
        /// <param name="buffer">buffer to be converted</param>
        /// <param name="start">start position of the buffer</param>
        /// <returns>unsigned 32</returns>
        public static uint DecodeBytesToUInt32(byte[] buffer, int start)
        {
            if (buffer == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullReference);
            }
            if (start < 0)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.Arithmetic);
            }
            if (buffer.Length < start + 4)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.OutOfRange);
            }
            UInt32 Uint32Value = 0x00000000;
            // Big-endian. For example, bytes 0x12 0x34 0x56 0x78 give 0x12345678.
            for (int i = start; i < start + 4; i++)
            {
                Uint32Value <<= 8;
                Uint32Value += buffer[i];
            }
            return Uint32Value;
        }

        /// <summary>
        /// Takes a byte array and acts a uint16 converter
        /// </summary>
        /// <param name="buffer">buffer to be converted</param>
        /// <param name="start">start position of the buffer</param>
        /// <returns>unsigned 16</returns>
        public static ushort DecodeBytesToUInt16(byte[] buffer, int start)
        {
            if (buffer == null)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.NullReference);
            }
            if (start < 0)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.Arithmetic);
            }
            if (buffer.Length < start + 2)
            {
                throw new GeneralError.GeneralException(GeneralError.GeneralErrorCode.OutOfRange);
            }
            return (ushort)((buffer[start] << 8) + buffer[start + 1]);
        }

        /// <summary>
        /// Wrapper for the stream read byte, that throws a communication error if bad data is encountered.
        /// </summary>
        /// <param name="strm">stream to read byte from</param>
        /// <returns>byte read from stream</returns>
        private static byte ReadByte(Stream strm)
        {
            int ch = strm.ReadByte();
            if (ch < 0)
            {
                throw new CommonCommunicationError.CommonCommunicationException(CommonCommunicationError.CommonCommunicationErrorCode.BadMessageFormat);
            }
            return (byte)ch;
        }
    }

    /// <summary>
    /// Date code functions
    /// </summary>
    public class RcmpDatecode : RcmpBaseMessage
    {
        private byte[] m_datecode;

        private byte m_source;

        private byte m_operation;

        /// <summary>
        /// RCMP DateCode class.
        /// </summary>
        /// <param name="operation">the operation to be done by the radio</param>
        /// <param name="datecode">the datecode to be written to the radio if that is the operation</param>
        /// <param name="source">the source bits</param>
        public RcmpDatecode(byte operation, byte[] datecode, ushort source)
        {
            this.Opcode = 0x0019;
            m_operation = operation;
            if (datecode != null)
            {
                m_datecode = new byte[datecode.Length];
                datecode.CopyTo(m_datecode, 0);
            }
            
            // Only the first byte from BitConverter is kept. On a little-endian host this is the
            // low byte, so 0x0102 becomes 0x02.
            byte[] tempArray = BitConverter.GetBytes(source);
            if (tempArray != null)
            {
                this.m_source = tempArray[0];
            }
        }
        



        #region private members

        /// <summary>
        /// Datecode operation, if it is 0x01, it is a write operation, if it is 0x00, it is a read operation.
        /// </summary>
        private byte Operation
        {
            get
            {
                return m_operation;
            }
            set
            {
                m_operation = value;
            }
        }

        /// <summary>
        /// Datecode data
        /// </summary>
        private byte[] Datecode
        {
            get
            {
                if (m_datecode == null)
                {
                    return null;
                }
                byte[] tmp = new byte[m_datecode.Length];
                m_datecode.CopyTo(tmp, 0);
                return tmp;
            }
        }

        /// <summary>
        /// Current source
        /// </summary>
        private ushort Source
        {
            get
            {
                return BitConverter.ToUInt16(new[] { m_source, (byte)0 }, 0);
                
            }
        }
        #endregion
        /// <summary>
        /// Encode datecode information into bytes.
        /// </summary>
        /// <param name="buffer">byte array data</param>
        /// <param name="offset">offset</param>
        /// <returns>offset</returns>
        public override int BuildCommandMessage(byte[] buffer, int offset)
        {
            // A read must carry no datecode and a write must carry one. Other operation values
            // skip both checks.
            if (m_operation == (byte)RCMP_DATECODE_OPERATION.RCMP_DATECODE_OPERATION_READ)
            {
                if (m_datecode != null)
                {
                    throw new ArgumentException("Argument for Datecode is not null for Read Operations");
                }
            }
            else if (m_operation == (byte)RCMP_DATECODE_OPERATION.RCMP_DATECODE_OPERATION_WRITE)
            {
                if (m_datecode == null)
                {
                    throw new ArgumentException("Argument for Datecode is null for Write Operations");
                }
            }

            if (m_datecode == null)
            {
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_operation);
            }
            else
            {
                // The source byte follows the datecode bytes, which matches the decoder's split of
                // the last byte.
                return RcmpCommon.ConstructBytes(buffer, offset, Opcode, m_operation, m_datecode, m_source);
            }
        }


        /// <summary>
        /// Decode RCMP response message into datecode and source.
        /// </summary>
        /// <param name="replyBuffer">reply buffer</param>
        /// <param name="offset">offset</param>
        /// <param name="length">length</param>
        public override void DecodeReplyMessage(byte[] replyBuffer, int offset, int length)
        {
            ReplyResult = RcmpCommon.CheckReplyHeader(replyBuffer, offset, (ushort)(Opcode | RcmpCommon.RcmpReplyOpcodeFlag));

            if (ReplyResult == RcmpReplyResult.Success)
            {
                // The whole body after the header is read into one array. The last byte is the
                // source, and everything before it is the datecode.
                object[] replyArgs = new object[] { RcmpCommon.byteArrayObj };

                RcmpCommon.DecodeBytes(replyBuffer, offset + RcmpCommon.RcmpBasicReplyHeaderSize, length - RcmpCommon.RcmpBasicReplyHeaderSize, replyArgs);
                // This needs length of at least 4. With exactly 3, the size is -1 and the
                // allocation throws. For example, a length of 8 gives a 4-byte datecode and the
                // source at index 4.
                m_datecode = new byte[length - 1 - RcmpCommon.RcmpBasicReplyHeaderSize];
                Array.Copy(((byte[])replyArgs[0]), 0, m_datecode, 0, length - 1 - RcmpCommon.RcmpBasicReplyHeaderSize);
                m_source = ((byte[])replyArgs[0])[length - 1 - RcmpCommon.RcmpBasicReplyHeaderSize];
              
            }
        }
    }
}
