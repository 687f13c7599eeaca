using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Pritatro.Common.Communication.ProvisioningRequest
{
    /// <summary>
    /// POST cmss/config: the files of one configuration set as a multipart form, one part per
    /// file under its name.
    /// </summary>
    public class HttpProvUploadConfig : HttpProvMessageBase
    {
        public HttpProvUploadConfig(Dictionary<string, Stream> files)
            : base(HttpMethod.Post, "config")
        {
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, Stream> file in files)
            {
                content.Add(new StreamContent(file.Value), "file", file.Key);
            }

            RequestMessage.Content = content;
        }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
        }
    }
}
