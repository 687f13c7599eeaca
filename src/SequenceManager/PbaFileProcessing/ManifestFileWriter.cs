/*
 * Writes manifest fields as raw bytes into an in-memory stream, with an optional second buffer
 * that gathers one record so its bytes can be handed back as well as added to the main stream.
 * Callers open a record with BeginWrite, add fields with the Write overloads, and close it with
 * EndWrite. Writes made while no record is open go straight to the main stream. Every overload
 * ignores its name argument and writes only the value's bytes, with multi-byte integers in
 * big-endian order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    public sealed class ManifestFileWriter : IDisposable
    {
        private readonly MemoryStream ms = new MemoryStream();

        private readonly XDocument doc = new XDocument();

        /// <summary>
        /// Non-null only between BeginWrite and EndWrite; while set, it takes all writes in place
        /// of the main stream.
        /// </summary>
        private MemoryStream bufStream;

        /// <summary>
        /// ToArray returns a copy of the whole main stream whatever its position, including every
        /// record already flushed by EndWrite.
        /// </summary>
        internal byte[] GetBytes()
        {
            return this.ms.ToArray();
        }

        /// <summary>
        /// Throws if a record is already open, so records cannot nest.
        /// </summary>
        internal void BeginWrite()
        {
            if (bufStream != null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} should be null.", "bufStream"));
            }
            this.bufStream = new MemoryStream();
        }

        /// <summary>
        /// Needs a prior BeginWrite, since the buffer is null otherwise; the record's bytes are
        /// appended to the main stream and also returned.
        /// </summary>
        internal byte[] EndWrite()
        {
            // WriteTo copies the buffer's entire contents regardless of its current position.
            this.bufStream.WriteTo(this.ms);
            var data = this.bufStream.ToArray();
            // Clearing the buffer sends later writes back to the main stream and lets BeginWrite
            // be called again.
            this.bufStream = null;
            return data;
        }

        internal void Write(string name, byte obj)
        {
            if (this.bufStream != null)
            {
                this.bufStream.WriteByte(obj);
            }
            else
            {
                this.ms.WriteByte(obj);
            }
        }

        internal void Write(string name, string obj)
        {
            // ASCII encoding turns each character outside 0–127 into '?' and writes no length
            // prefix or terminator.
            var bytes = Encoding.ASCII.GetBytes(obj.ToString());
            if (this.bufStream != null)
            {
                this.bufStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                this.ms.Write(bytes, 0, bytes.Length);
            }
        }

        internal void Write(string name, byte[] obj)
        {
            if (this.bufStream != null)
            {
                this.bufStream.Write(obj, 0, obj.Length);
            }
            else
            {
                this.ms.Write(obj, 0, obj.Length);
            }
        }

        internal void Write(string name, char[] obj)
        {
            foreach (var c in obj)
            {
                if (this.bufStream != null)
                {
                    // The cast keeps only the low 8 bits, so 'A' (0x41) becomes 0x41 while a
                    // character such as U+0141 becomes 0x41 too.
                    this.bufStream.WriteByte((byte)c);
                }
                else
                {
                    this.ms.WriteByte((byte)c);
                }
            }
        }

        /// <summary>
        /// Most significant byte first: 0x01020304 is written as 01 02 03 04.
        /// </summary>
        internal void Write(string name, uint obj)
        {
            uint value = obj;
            if (this.bufStream != null)
            {
                this.bufStream.WriteByte((byte)((value >> 24) & 0xFF));
                this.bufStream.WriteByte((byte)((value >> 16) & 0xFF));
                this.bufStream.WriteByte((byte)((value >> 8) & 0xFF));
                this.bufStream.WriteByte((byte)(value & 0xFF));
            }
            else
            {
                this.ms.WriteByte((byte)((value >> 24) & 0xFF));
                this.ms.WriteByte((byte)((value >> 16) & 0xFF));
                this.ms.WriteByte((byte)((value >> 8) & 0xFF));
                this.ms.WriteByte((byte)(value & 0xFF));
            }
        }

        /// <summary>
        /// Writes only to the record buffer, so it must be called between BeginWrite and EndWrite;
        /// 0x1234 becomes 12 34.
        /// </summary>
        internal void Write(string name, ushort obj)
        {
            ushort value = obj;
            this.bufStream.WriteByte((byte)((value >> 8) & 0xFF));
            this.bufStream.WriteByte((byte)(value & 0xFF));
        }

        public void Dispose()
        {
            if (bufStream != null)
            {
                this.bufStream.Dispose();
            }
            this.ms.Dispose();
        }
    }
}
