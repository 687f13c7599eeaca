/*
 * Parses a package manifest XML, from bytes or from a file path, into version strings and a list
 * of component descriptions. Both constructors load the document with external resolution turned
 * off and pass it to AnalyseOBManifist. That method reads a schema version attribute from the root
 * element and the other values from the root's child elements named in OBConstants. A value whose
 * attribute or element is absent stays null. When the path does not exist, the path constructor
 * does nothing, which also leaves Components null.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Pritatro.Common.Communication.CommonUtil;
namespace Pritatro.Common.Communication.SequenceManager.PbaFileProcessing
{
    public class OBManifest
    {
        public string SchemaVersion { get; private set; }

        public string ManifestVersion { get; private set; }

        public string PackageVersion { get; private set; }

        public string PackageDescription { get; private set; }

        public List<Componet> Components { get; private set; }

        public OBManifest(byte[] manifestFile)
        {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver null, loading does not fetch external DTDs or entities referenced
            // by the document.
            doc.XmlResolver = null;
            using (MemoryStream ms = new MemoryStream(manifestFile))
            {
                doc.Load(ms);
                AnalyseOBManifist(doc);
                ms.Close();
            }
        }

        public OBManifest(string manifestFile)
        {
            if (File.Exists(manifestFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(manifestFile);
                AnalyseOBManifist(doc);
            }
        }

        private void AnalyseOBManifist(XmlDocument doc)
        {

            // schemaVersion is read as an attribute of the root element, unlike the other values,
            // which are child elements.
            XmlNode node = doc.DocumentElement.Attributes.GetNamedItem(OBConstants.SchemaVersion);
            if (node != null)
                this.SchemaVersion = node.Value.Trim();

            // The XPath names are relative, so only direct children of the root match; with
            // several matches SelectSingleNode takes the first.
            node = doc.DocumentElement.SelectSingleNode(OBConstants.ManifestVersion);
            if (node != null)
                this.ManifestVersion = node.InnerText.Trim();

            node = doc.DocumentElement.SelectSingleNode(OBConstants.PackageVersion);
            if (node != null)
                this.PackageVersion = node.InnerText.Trim();

            node = doc.DocumentElement.SelectSingleNode(OBConstants.PackageDescription);
            if (node != null)
                this.PackageDescription = node.InnerText.Trim();

            XmlNodeList nodes = doc.DocumentElement.SelectNodes(OBConstants.Component);
            // Components is non-null after any parse, even when no component elements exist.
            this.Components = new List<Componet>();
            this.Components.Clear();
            if (nodes != null)
            {
                foreach (XmlNode componentNode in nodes)
                {
                    // Every component element yields an entry; a missing child element leaves that
                    // property null, and present values are trimmed of surrounding whitespace.
                    Componet com = new Componet();
                    node = componentNode.SelectSingleNode(OBConstants.SourceFilename);
                    if (node != null)
                    {
                        com.SourceFilename = node.InnerText.Trim();
                    }
                    node = componentNode.SelectSingleNode(OBConstants.FileType);
                    if (node != null)
                    {
                        com.FileType = node.InnerText.Trim();
                    }
                    node = componentNode.SelectSingleNode(OBConstants.FileName);
                    if (node != null)
                    {
                        com.FileName = node.InnerText.Trim();
                    }
                    node = componentNode.SelectSingleNode(OBConstants.TargetDir);
                    if (node != null)
                    {
                        com.TargetDir = node.InnerText.Trim();
                    }
                    node = componentNode.SelectSingleNode(OBConstants.FileDescrip);
                    if (node != null)
                    {
                        com.FileDescrip = node.InnerText.Trim();
                    }
                    this.Components.Add(com);
                }
            }
        }


    }

    public class Componet
    {
        public string SourceFilename { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public string TargetDir { get; set; }
        public string FileDescrip { get; set; }
    }

    public class OBConstants
    {
        public const string SchemaVersion = "schemaVersion";
        public const string ManifestVersion = "manifestVersion";
        public const string PackageVersion = "packageVersion";
        public const string PackageDescription = "packageDescription";
        public const string Component = "component";
        public const string SourceFilename = "sourceFilename";
        public const string FileType = "fileType";
        public const string FileName = "fileName";
        public const string TargetDir = "targetDir";
        public const string FileDescrip = "fileDescrip";
        /// <summary>
        /// OBPackage matches this as a case-insensitive suffix of archive entry names.
        /// </summary>
        public const string MANIFESTFILENAME = "Manifest.xml";
    }
}
