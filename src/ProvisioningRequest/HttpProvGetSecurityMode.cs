/*
 * Asks the unit's provisioning service which security mode it is in and keeps the text reply.
 */
using System.Net.Http;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// GET cmss/securitymode: &lt;SecurityMode&gt;, the security mode, SECURE or UNSECURE.
    /// </summary>
    public class HttpProvGetSecurityMode : HttpProvMessageBase
    {
        public HttpProvGetSecurityMode()
            : base(HttpMethod.Get, "securitymode")
        {
        }

        public string SecurityMode { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            // Null for an empty body; the text is stored without checking it against SECURE or
            // UNSECURE.
            SecurityMode = LoadXml(response)?.InnerText;
        }
    }
}
