using System.Net.Http;
using System.Text;
using System.Security;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// POST cmss/authkey: &lt;AuthKey id="alias"&gt;key (Base64)&lt;/AuthKey&gt;, the key the
    /// service authenticates with from now on.
    /// </summary>
    public class HttpProvUpdateAuthKey : HttpProvMessageBase
    {
        public HttpProvUpdateAuthKey(string keyBase64, string keyId)
            : base(HttpMethod.Post, "authkey")
        {
            string body = "<AuthKey id=\"" + SecurityElement.Escape(keyId) + "\">" + SecurityElement.Escape(keyBase64) + "</AuthKey>";
            RequestMessage.Content = new StringContent(body, Encoding.UTF8, "application/xml");
        }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
        }
    }
}
