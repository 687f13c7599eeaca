/*
 * Holds one process-wide packet-size setting for PCR WiFi, read from an XML file when the
 * singleton is first touched. Any read or parse failure is swallowed and a fallback applies.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Pritatro.Common.Communication.CommonUtil;

namespace Pritatro.Common.Communication.CommunicationManager
{
    internal class GeneralConfigs
    {
        private const string GeneralConfigFilePath = "GeneralConfigs.xml";

        static readonly GeneralConfigs _self = new GeneralConfigs();
        
        private GeneralConfigs()
        {   
            string currentAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Resolves to the executing assembly's folder plus
            // Metadata/PCR/configs/GeneralConfigs.xml, so the working directory does not matter.
            string dictionaryConfigFile = Path.Combine(currentAssemblyFolder, "Metadata", "PCR", "configs", GeneralConfigFilePath);
            LoadConfigs(dictionaryConfigFile);
        }
        internal static GeneralConfigs Instance
        {
            get { return _self; }
        }
        internal void LoadConfigs(string configFilePath)
        {
            if (File.Exists(configFilePath))
            {
                try
                {
                    using (FileStream fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fs);

                        XmlNode node = doc.SelectSingleNode("GeneralConfigs/PCRWiFiMaxPacketSize");
                        if (node != null)
                        {
                            // The XML gives the size in kilobytes, so a value of 8 yields 8192.
                            PCRWiFiMaxPacketSize = Convert.ToInt32(node.InnerText) * 1024;
                        }
                    }
                }
                catch
                {
                    // it is ok, heh. No xml entries are required
                }
            }
            // Covers a missing file, a missing node, a swallowed error or a zero entry; the
            // fallback 10000 is stored as is, not scaled by 1024. A later call that fails keeps
            // any earlier nonzero value.
            if (PCRWiFiMaxPacketSize == 0)
            {
                PCRWiFiMaxPacketSize = 10000;
            }
        }

        public int PCRWiFiMaxPacketSize { get; set; }
    }
}
