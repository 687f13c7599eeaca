using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Pritatro.Common.Communication.PCR.Requests
{
    /// <summary>
    /// GET of a job file. A unit still preparing the file answers 503 with Retry-After, which
    /// sets RetryAfter instead of failing.
    /// </summary>
    public class GetFileRequest : HttpPcrMessageBase
    {
        public GetFileRequest(string url)
            : base(HttpMethod.Get, url)
        {
        }

        public Stream ResponseData { get; private set; }

        /// <summary>
        /// How long to wait before asking again; null when the file came.
        /// </summary>
        public TimeSpan? RetryAfter { get; private set; }

        protected override bool AcceptsStatus(HttpResponseMessage response)
        {
            return response.StatusCode == HttpStatusCode.ServiceUnavailable && response.Headers.RetryAfter != null;
        }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                RetryConditionHeaderValue retry = response.Headers.RetryAfter;
                RetryAfter = retry.Delta ?? (retry.Date.HasValue ? retry.Date.Value - DateTimeOffset.UtcNow : TimeSpan.Zero);
                ResponseData = null;
                return;
            }

            RetryAfter = null;
            ResponseData = new MemoryStream(response.Content.ReadAsByteArrayAsync().Result);
        }
    }
}
