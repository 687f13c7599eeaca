using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Pritatro.Common.Communication.AmpRequest.Models;

namespace Pritatro.Common.Communication.AmpRequest
{
    /// <summary>
    /// Posts a job descriptor to the radio as JSON; the files it names follow under their names.
    /// </summary>
    public class HttpAmpPostJobDescriptorRequest : HttpAmpMessageBase
    {
        public const string JobsUri = "/api/jobs";

        public HttpAmpPostJobDescriptorRequest(HttpJobDescriptor jobDescriptor)
            : base(HttpMethod.Post, JobsUri)
        {
            RequestMessage.Content = new StringContent(JsonConvert.SerializeObject(jobDescriptor), Encoding.UTF8, "application/json");
        }
    }
}
