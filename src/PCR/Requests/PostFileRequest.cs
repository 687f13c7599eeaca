/*
 * Builds a POST whose zip body comes either from a byte array or from a local file opened for
 * reading; the unit's reply carries nothing to decode.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Pritatro.Common.Communication.PCR.Requests
{
    /// <summary>
    /// POST of a job file, from memory or from a local file (streamed, with an optional timeout).
    /// </summary>
    public class PostFileRequest : HttpPcrMessageBase
    {
        public PostFileRequest(string url, byte[] fileContent)
            : base(HttpMethod.Post, url)
        {
            RequestMessage.Content = new ByteArrayContent(fileContent);
            RequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
        }

        public PostFileRequest(string url, string filePath, int? timeout = null)
            : base(HttpMethod.Post, url)
        {
            // The file is opened here, when the request is built, so a missing path throws from
            // the constructor; FileShare.Read lets other readers open it meanwhile.
            RequestMessage.Content = new StreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read));
            RequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
            if (timeout.HasValue)
            {
                ReadTimeout = timeout.Value;
            }
        }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
        }
    }
}
