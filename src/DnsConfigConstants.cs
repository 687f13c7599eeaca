namespace Pritatro.Common.Communication
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// DNS Constants.
    /// </summary>
    public class DnsConfigConstants
    {
        /// <summary>
        /// Kept empty and never read in this class; the config path is rebuilt from the assembly
        /// location on every get.
        /// </summary>
        private static readonly string _binDir = string.Empty;

        /// <summary>
        /// Dns Config Folder.
        /// </summary>
        public static readonly string DNS_CONFIG_METADATA_FOLDER = "DNS";
        /// <summary>
        /// Dns Meta data folder.
        /// </summary>
        public static readonly string DNS_METADATA_FOLDER = "MetaData";
        /// <summary>
        /// Dns Config file.
        /// </summary>
        public static readonly string DNS_CONFIG_FILE = "DNSConfig.xml";
        /// <summary>
        /// Dns body start index.
        /// </summary>
        public static readonly int DNS_BODY_START_INDEX = 12;

        /// <summary>
        /// Config File Path.
        /// </summary>
        public static string ConfigFilePath
        {
            get
            {
                // Resolves to <assembly dir>\MetaData\DNS\DNSConfig.xml, so the file must ship
                // beside the executing assembly, not the working directory.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DnsConfigConstants.DNS_METADATA_FOLDER, DnsConfigConstants.DNS_CONFIG_METADATA_FOLDER, DnsConfigConstants.DNS_CONFIG_FILE);
            }
        }
    }
}
