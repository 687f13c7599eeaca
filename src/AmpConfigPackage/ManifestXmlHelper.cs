/*
 * Builds the XML manifest for a configuration package as an in-memory UTF-8 stream. The manifest
 * describes exactly one codeplug component. CreateManifest creates the stream and passes it to
 * GenerateManifestXml, which checks the file name and owns the XmlWriter.
 * GenerateDocumentStructure then writes the root element and its fixed version fields, and hands
 * off to GenerateManifestCodeplugComponent for the component block. The stream is returned
 * rewound, and the caller owns and disposes it.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.Communication.Pba;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.AmpConfigPackage
{
    public static class ManifestXmlHelper
    {
        public static MemoryStream CreateManifest(string codeplugFileName)
        {
            var manifestStream = new MemoryStream();
            GenerateManifestXml(manifestStream, codeplugFileName);
            // The writer leaves the position at the end of the document. Rewinding lets a caller
            // that reads from the current position see the whole manifest.
            manifestStream.Position = 0;
            return manifestStream;
        }

        private static void GenerateManifestXml(Stream manifestStream, string codeplugFileName)
        {
            // An empty name is rejected too, even though the exception type names only the null
            // case.
            if (string.IsNullOrEmpty(codeplugFileName))
                throw new ArgumentNullException("codeplugFileName", "Parameter cannot be empty or null");

            var xmlWriterSettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
            // CloseOutput keeps its default of false, so disposing the writer leaves the
            // MemoryStream open for CreateManifest to rewind and return.
            using (var writer = XmlWriter.Create(manifestStream, xmlWriterSettings))
            {
                GenerateDocumentStructure(writer, codeplugFileName);
                writer.Flush();
            }
        }

        private static void GenerateDocumentStructure(XmlWriter writer, string codeplugFileName)
        {
            // Passing true writes standalone="yes" into the XML declaration.
            writer.WriteStartDocument(true);
            writer.WriteStartElement("RadioNext");
            writer.WriteAttributeString("schemaVersion", "1.1.1");
            // The xsi prefix is declared here so the next attribute can be placed in that
            // namespace.
            writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
            writer.WriteAttributeString("xsi", "noNamespaceSchemaLocation", null, "URL");
            writer.WriteElementString("manifestVersion", "1.0.0");
            writer.WriteElementString("packageVersion", "1.1.1");
            writer.WriteElementString("packageDescription", "Device Manager Configuration File v1.0.1");
            GenerateManifestCodeplugComponent(writer, codeplugFileName);
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        private static void GenerateManifestCodeplugComponent(XmlWriter writer, string codeplugFileName)
        {
            writer.WriteStartElement("component");
            writer.WriteElementString("sourceFilename", codeplugFileName);
            writer.WriteStartElement("fileType");
            writer.WriteAttributeString("subType", "Codeplug");
            writer.WriteString("Codeplug");
            writer.WriteEndElement();
            writer.WriteStartElement("fileName");
            // WriteFullEndElement forces an explicit empty pair such as <fileName></fileName>
            // instead of a self-closing tag; the same holds for targetDir below.
            writer.WriteString(string.Empty);
            writer.WriteFullEndElement();
            writer.WriteStartElement("targetDir");
            writer.WriteString(string.Empty);
            writer.WriteFullEndElement();
            writer.WriteEndElement();
        }
    }
}
