using System.Net.Http;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// POST cmss/securitymode/on. Switches the service to secure mode: later requests must be authenticated.
    /// </summary>
    public class HttpProvSecureModeOn : HttpProvMessageBase
    {
        public HttpProvSecureModeOn()
            : base(HttpMethod.Post, "securitymode/on")
        {
        }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
        }
    }
}
