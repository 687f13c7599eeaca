using System.Net.Http;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// GET cmss/cfs: &lt;HardwareId&gt;, the hardware ID of the configuration file set.
    /// </summary>
    public class HttpProvGetCfs : HttpProvMessageBase
    {
        public HttpProvGetCfs()
            : base(HttpMethod.Get, "cfs")
        {
        }

        public string CFSHardwareID { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            CFSHardwareID = LoadXml(response)?.InnerText;
        }
    }
}
