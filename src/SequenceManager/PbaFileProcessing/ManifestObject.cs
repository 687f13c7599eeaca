/*
 * Holds one manifest entry's metadata and writes it through ManifestFileWriter. WriteToStream
 * wraps the header fields in one BeginWrite/EndWrite pair and ignores the returned record bytes.
 * The record is 4-byte ID, 2-byte file number, three 1-byte enum codes, 4-byte option flag, 1-byte
 * path length and a 128-byte path, 142 bytes in all. The 32-byte digest follows outside the
 * record, so it reaches the main stream but not the record bytes.
 */
using System;
using System.Collections.Generic;
using Pritatro.Common.Communication.SequenceManager.PbaFileProcessing;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    public class ManifestObject : IManifestItem
    {
        /// <summary>
        /// LocalPaths stays null here, and MessageDigest must be set before WriteToStream, which
        /// copies from it.
        /// </summary>
        public ManifestObject()
        {
            this.RemotePaths = new List<string>();
            this.MessageDigest = null;
        }

        internal UInt32 ObjectID
        {
            get;
            set;
        }

        internal UInt16 FileNum
        {
            get;
            set;
        }

        internal CompressionMethod CompressionMethod
        {
            get;
            set;
        }

        internal EncryptionMethod EncryptionMethod
        {
            get;
            set;
        }

        internal FileObjectType ObjectType
        {
            get;
            set;
        }

        internal UInt32 OptionFlag
        {
            get;
            set;
        }

        internal string ObjectPath
        {
            get;
            set;
        }

        internal byte[] MessageDigest
        {
            get;
            set;
        }

        internal List<string> LocalPaths
        {
            get;
            set;
        }

        internal List<string> RemotePaths
        {
            get;
            set;
        }

        internal FileType FileType
        {
            get;
            set;
        }

        internal bool AllowEmpty
        {
            get;
            set;
        }

        public void WriteToStream(ManifestFileWriter writer)
        {
            writer.BeginWrite();
            writer.Write("objectID",this.ObjectID);
            // The ushort overload writes only to the open record buffer, so this call must stay
            // after BeginWrite.
            writer.Write("fileNum", this.FileNum);
            writer.Write("CompressionMethod", (byte)this.CompressionMethod);
            writer.Write("EncryptionMethod", (byte)this.EncryptionMethod);
            writer.Write("ObjectType", (byte)this.ObjectType);
            writer.Write("OptionFlag", this.OptionFlag);
            // The path array is fixed at 128 characters, so a longer ObjectPath makes the
            // Array.Copy below throw.
            writer.Write("ObjectPathLength", (byte)this.ObjectPath.Length);
            // Unused slots keep '\0' and are written as zero bytes, padding a 5-character path
            // with 123 zeros.
            var path = new char[128];
            Array.Copy(this.ObjectPath.ToCharArray(), path, this.ObjectPath.Length);
            writer.Write("ObjectPath", path );
            writer.EndWrite();

            // A shorter digest is zero-padded to 32 bytes, while one longer than 32 makes
            // Array.Copy throw.
            var digest = new byte[32];
            Array.Copy(this.MessageDigest, digest, this.MessageDigest.Length);
            writer.Write("MessageDigest", digest);
        }

        /// <summary>
        /// Both conditions are needed: a zero file number alone does not count as empty unless
        /// AllowEmpty is set.
        /// </summary>
        internal bool IsEmpty()
        {
            return this.FileNum == 0 && AllowEmpty;
        }
    }
}
