/*
 * Builds a binary manifest from a header, each non-empty manifest object and a signature over all
 * bytes written before it. Objects are added with AddManifestObject, which merges local paths when
 * the ObjectID is already present, and removed with RemoveManifestObject. GenereateFileContent
 * runs WriteToStream on a new writer and returns its bytes. The header count is reset on every
 * add, remove and write, and each write replaces it with the number of non-empty objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    public class ManifestFile : IManifestItem
    {
        private readonly ManifestFileHeader fileHeader;
        /// <summary>
        /// Holds at most one object per ObjectID, empty ones included; empty objects are dropped
        /// only when writing.
        /// </summary>
        private readonly List<ManifestObject> objectList = new List<ManifestObject>();

        internal ManifestFile(ManifestFileHeader header)
        {
            this.fileHeader = header;
        }

        /// <summary>
        /// Generate signed manifest file content
        /// </summary>
        /// <returns>manifest file content</returns>
        public byte[] GenereateFileContent()
        {
            using (ManifestFileWriter writer = new ManifestFileWriter())
            {
                this.WriteToStream(writer);
                return writer.GetBytes();
            }
        }

        /// <summary>
        /// Get the manifest object list
        /// </summary>
        public List<ManifestObject> MOList
        {
            get
            {
                return objectList;
            }
        }

        public void WriteToStream(ManifestFileWriter writer)
        {
            List<ManifestObject> nonEmptyObjList = GetNonEmptyMOList();

            // The count is set before the header is written so it matches the objects that follow:
            // with three objects of which one is empty, objectnum is written as 2.
            fileHeader.ObjectNum = (uint)nonEmptyObjList.Count();

            fileHeader.WriteToStream(writer);

            foreach (ManifestObject mo in nonEmptyObjList)
            {
                if (!mo.IsEmpty())
                {
                    mo.WriteToStream(writer);
                }
            }

            // The signature must come last because it hashes the bytes already in the writer;
            // anything written after it would not be covered.
            WriteSignature(writer);
        }

        public void AddManifestObject(ManifestObject obj)
        {
            // A repeated ObjectID is not added again; its local paths are merged into the existing
            // entry, skipping ones already there, e.g. existing {a} plus {a, b} gives {a, b}.
            ManifestObject mo = objectList.Find(s => s.ObjectID == obj.ObjectID);
            if (mo == null)
            {
                objectList.Add(obj);
            }
            else
            {
                foreach (string localPath in obj.LocalPaths)
                {
                    if (!mo.LocalPaths.Contains(localPath))
                    {
                        mo.LocalPaths.Add(localPath);
                    }
                }
            }
            // Counts empty objects too; WriteToStream overwrites this with the non-empty count.
            fileHeader.ObjectNum = (uint)this.objectList.Count;
        }

        public void RemoveManifestObject(ManifestObject obj)
        {
            ManifestObject mo = objectList.Find(s => s.ObjectID == obj.ObjectID);
            if (mo != null)
            {
                objectList.Remove(mo);
            }
            fileHeader.ObjectNum = (uint)this.objectList.Count;
        }

        private void WriteSignature(ManifestFileWriter writer)
        {
            byte[] hash = WiFiUtility.getHashSha256(writer.GetBytes());
            char[] signature = new char[32];
            // Each of the 32 SHA-256 bytes becomes one char, filling the fixed 32-char signature
            // field.
            Array.Copy(hash, signature, hash.Length);
            writer.Write("Signature", signature);
        }

        private List<ManifestObject> GetNonEmptyMOList()
        {
            List<ManifestObject> result = new List<ManifestObject>();

            foreach (ManifestObject mo in objectList)
            {
                if (!mo.IsEmpty())
                {
                    result.Add(mo);
                }
            }

            return result;
        }
    }

    internal class ManifestFileHeader : IManifestItem
    {
        private uint objNum;
        public uint ObjectNum
        {
            set
            {
                this.objNum = (uint)value;
            }
        }

        public void WriteToStream(ManifestFileWriter writer)
        {
            writer.Write("headerversion", headerVersion.ToCharArray());
            writer.Write("objectnum", objNum);
        }

        private readonly string headerVersion = "0100";
    }
}
