/*
 * Holds DNS settings read from an XML file whose root element is DNSConfig, with child elements
 * GroupIP, Port, OTAPTCP, PasswordIndex and PID. LoadConfig fills the properties in that order,
 * and any property whose element is absent keeps its previous value.
 */
namespace Pritatro.Common.Communication
{
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Dns configration.
    /// </summary>
    public class DnsConfig
    {
        /// <summary>
        /// Group Ip.
        /// </summary>
        public string GroupIP { get; set; }
        /// <summary>
        /// port number.
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// OTAP, TCP
        /// </summary>
        public string OTAPTCP { get; set; }
        /// <summary>
        /// Password Index.
        /// </summary>
        public string PasswordIndex { get; set; }
        /// <summary>
        /// to load the config file.
        /// </summary>
        /// <param name="configFilePath"></param>
        public void LoadConfig(string configFilePath)
        {
            // A null path leaves every property untouched, while an empty or missing path fails
            // inside the try below and is silenced.
            if (configFilePath == null)
            {
                return;
            }

            // Every exception is swallowed, including a missing file, malformed XML or a Port that
            // int.Parse rejects, so callers get no signal. Properties assigned before the failure
            // keep their new values, and later ones stay as they were.
            try
            {
                using (FileStream fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
                {
                    XmlDocument xdConfiguration = new XmlDocument();
                    xdConfiguration.Load(fs);

                    XmlNode nodeConfig = xdConfiguration.SelectSingleNode("DNSConfig/GroupIP");
                    if (nodeConfig != null)
                    {
                        this.GroupIP = nodeConfig.InnerText;
                    }

                    nodeConfig = xdConfiguration.SelectSingleNode("DNSConfig/Port");
                    if (nodeConfig != null)
                    {
                        // Port must be plain integer text such as 53. Text like "abc" throws here
                        // and stops the read, so OTAPTCP, PasswordIndex and PID are not loaded.
                        this.Port = int.Parse(nodeConfig.InnerText);
                    }

                    nodeConfig = xdConfiguration.SelectSingleNode("DNSConfig/OTAPTCP");
                    if (nodeConfig != null)
                    {
                        this.OTAPTCP = nodeConfig.InnerText;
                    }

                    nodeConfig = xdConfiguration.SelectSingleNode("DNSConfig/PasswordIndex");
                    if (nodeConfig != null)
                    {
                        this.PasswordIndex = nodeConfig.InnerText;
                    }

                    nodeConfig = xdConfiguration.SelectSingleNode("DNSConfig/PID");
                    if (nodeConfig != null)
                    {
                        this.PID = nodeConfig.InnerText;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets or sets the PID.
        /// </summary>
        public string PID { get; set; }
    }
}
