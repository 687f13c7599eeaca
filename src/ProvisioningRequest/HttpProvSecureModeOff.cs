using System.Net.Http;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// POST cmss/securitymode/off. Switches the service out of secure mode; sent authenticated.
    /// </summary>
    public class HttpProvSecureModeOff : HttpProvMessageBase
    {
        public HttpProvSecureModeOff()
            : base(HttpMethod.Post, "securitymode/off")
        {
        }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
        }
    }
}
