/*
 * Reads the versions of the unit's controller software and schemas into a ProvVersion.
 */
using System.Net.Http;
using System.Xml;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// GET cmss/version: &lt;Version&gt; with TcVersion, configSchemaVersion, SACSchemaVersion and
    /// TGSchemaVersion.
    /// </summary>
    public class HttpProvGetVersion : HttpProvMessageBase
    {
        public HttpProvGetVersion()
            : base(HttpMethod.Get, "version")
        {
        }

        public ProvVersion VersionData { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            XmlElement root = LoadXml(response);
            // Text returns null for a missing element or an empty body, so every field except
            // TcVersion may be null, while TcVersion falls back to an empty string. A ProvVersion
            // is made even for an empty body.
            VersionData = new ProvVersion
            {
                TcVersion = Text(root, "TcVersion") ?? string.Empty,
                configSchemaVersion = Text(root, "configSchemaVersion"),
                SACSchemaVersion = Text(root, "SACSchemaVersion"),
                TGSchemaVersion = Text(root, "TGSchemaVersion")
            };
        }
    }
}
