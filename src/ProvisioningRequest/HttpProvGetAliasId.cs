using System.Net.Http;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// GET cmss/aliasid: &lt;AliasId&gt;, the alias (ID) of the key the service authenticates with.
    /// </summary>
    public class HttpProvGetAliasId : HttpProvMessageBase
    {
        public HttpProvGetAliasId()
            : base(HttpMethod.Get, "aliasid")
        {
        }

        public string AliasId { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            AliasId = LoadXml(response)?.InnerText;
        }
    }
}
