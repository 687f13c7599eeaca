using System;
using System.IO;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Base Record data defination
    /// </summary>
    public class ResourceRecord
    {
        /// <summary>
        /// Resource record name
        /// </summary>
        public string NAME { get; set; }

        /// <summary>
        /// Resource record type
        /// </summary>
        public ushort TYPE { get; set; }

        /// <summary>
        /// Resource Class
        /// </summary>
        public ushort CLASS { get; set; }

        /// <summary>
        /// Set per record by code outside this file; none of the Serialize methods here read it.
        /// </summary>
        public bool IsCacheFlush { get; set; }

        /// <summary>
        /// Resource record TTL
        /// </summary>
        public uint TTL { get; set; }

        /// <summary>
        /// RDATA length
        /// </summary>
        public ushort RDLENGTH { get; set; }

        /// <summary>
        /// RDATA
        /// </summary>
        public byte[] RDATA { get; set; }

        /// <summary>
        /// To serialize the record
        /// </summary>
        /// <param name="stream">Stream</param>
        public virtual void Serialize(Stream stream)
        {
        }
    }

    /// <summary>
    /// A Record
    /// </summary>
    public class RecordA : ResourceRecord
    {
        /// <summary>
        /// Serialize here writes nothing to the stream.
        /// </summary>
        public string IP { get; set; }
        public override void Serialize(Stream stream)
        {
        }
    }

    /// <summary>
    /// Has no Serialize override, so it uses the base version, which writes nothing.
    /// </summary>
    public class RecordAAA : ResourceRecord
    {
        public string IPV6 { get; set; }
    }

    /// <summary>
    /// SRV Record
    /// </summary>
    public class RecordSRV : ResourceRecord
    {
        /// <summary>
        /// Priority
        /// </summary>
        public ushort Priority { get; set; }

        /// <summary>
        /// Weight
        /// </summary>
        public ushort Weight { get; set; }

        /// <summary>
        /// Port
        /// </summary>
        public ushort Port { get; set; }

        /// <summary>
        /// Target
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Writes nothing; Priority, Weight, Port and Target are not put on the stream.
        /// </summary>
        public override void Serialize(Stream stream)
        {
        }
    }

    public class RecordPTR : ResourceRecord
    {
        public string DomainName { get; set; }

        /// <summary>
        /// Writes NAME as length-prefixed labels with a terminator, then type, class, TTL,
        /// the data length and DomainName in the same label form; a null name is written as the root.
        /// </summary>
        public override void Serialize(Stream stream)
        {
            WriteName(stream, this.NAME);
            WriteUInt16(stream, this.TYPE);
            WriteUInt16(stream, this.CLASS);
            WriteUInt16(stream, (ushort)(this.TTL >> 16));
            WriteUInt16(stream, (ushort)this.TTL);
            using (MemoryStream rdata = new MemoryStream())
            {
                WriteName(rdata, this.DomainName);
                WriteUInt16(stream, (ushort)rdata.Length);
                rdata.WriteTo(stream);
            }
        }

        private static void WriteName(Stream stream, string name)
        {
            if (name != null)
            {
                foreach (string label in name.Split('.'))
                {
                    if (label.Length == 0) continue;
                    Byte[] bytes = System.Text.Encoding.ASCII.GetBytes(label);
                    stream.WriteByte((byte)bytes.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            stream.WriteByte(0);
        }

        private static void WriteUInt16(Stream stream, ushort value)
        {
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)value);
        }
    }

    public class RecordTXT : ResourceRecord
    {
        public System.Collections.Generic.Dictionary<string, string> Txts { get; set; }

        /// <summary>
        /// Separate from Txts; nothing here keeps the two in step.
        /// </summary>
        public byte TxtLength { get; set; }

        public RecordTXT()
        {
            this.Txts = new System.Collections.Generic.Dictionary<string, string>();
        }

        #region Protocol Methods
        public override void Serialize(Stream stream)
        {
        }
        #endregion Protocol Methods
    }

    /// <summary>
    /// Has no Serialize override, so it writes nothing.
    /// </summary>
    public class RecordOPT : ResourceRecord
    {
        public UInt16 UDPPayloadSize { get; set; }
        public byte CacheFlush { get; set; }
        public byte ExtendedRCODE { get; set; }
        public byte EDNS0Version { get; set; }
        public ushort Z { get; set; }
    }
}
