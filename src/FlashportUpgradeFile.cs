using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CommonCommunicationError;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// A flashport upgrade file: an XML document whose root holds the firmware components as
    /// S-record text (Component elements, by name), the topology (.bbf) as Base64 (a Topology
    /// element) and, in its checksum attribute, the CRC-32 (hex) of the UTF-8 text of those
    /// elements in document order.
    /// </summary>
    public class FlashportUpgradeFile
    {
        private const string ComponentElement = "Component";
        private const string TopologyElement = "Topology";
        private const string NameAttribute = "name";
        private const string ChecksumAttribute = "checksum";

        private readonly string m_Path;
        private XElement m_Root;

        public FlashportUpgradeFile(string path)
        {
            m_Path = path;
        }

        /// <summary>
        /// Loads the file and checks its checksum; false when it is missing, not an upgrade file
        /// or damaged.
        /// </summary>
        public bool OpenUpgradeFile()
        {
            try
            {
                return verifyChecksum();
            }
            catch (Exception ex)
            {
                TraceLogger.Instance.WriteError("Upgrade file {0} cannot be read: {1}", m_Path, ex.Message);
                m_Root = null;
                return false;
            }
        }

        /// <summary>
        /// Whether the content matches the checksum the file carries.
        /// </summary>
        public bool verifyChecksum()
        {
            XElement root = Load();
            uint expected;
            XAttribute checksum = root.Attribute(ChecksumAttribute);
            if (checksum == null || !uint.TryParse(checksum.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out expected))
            {
                return false;
            }
            byte[] content = Encoding.UTF8.GetBytes(string.Concat(root.Elements()
                .Where(e => e.Name == ComponentElement || e.Name == TopologyElement)
                .Select(e => e.Value)));
            return CheckSumCrc32.GetCrc32CheckSum(content) == expected;
        }

        /// <summary>
        /// The topology file the radio takes as update.bbf.
        /// </summary>
        public byte[] GetBBFFileData()
        {
            XElement topology = Load().Element(TopologyElement);
            if (topology == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
            }
            return Convert.FromBase64String(topology.Value.Trim());
        }

        /// <summary>
        /// The S-record text of the named component.
        /// </summary>
        public void GetComponentData(string componentName, out string componentData)
        {
            XElement component = Load().Elements(ComponentElement)
                .FirstOrDefault(e => string.Equals((string)e.Attribute(NameAttribute), componentName, StringComparison.Ordinal));
            if (component == null)
            {
                throw new CommonCommunicationException(CommonCommunicationErrorCode.EMPTY_MEMORY_IMAGE_LIST);
            }
            componentData = component.Value.Trim();
        }

        private XElement Load()
        {
            if (m_Root == null)
            {
                m_Root = XDocument.Load(m_Path).Root;
            }
            return m_Root;
        }
    }
}
