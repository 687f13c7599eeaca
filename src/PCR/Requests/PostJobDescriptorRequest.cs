/*
 * Posts a JSON job descriptor and parses the unit's reply into the list of files the job offers,
 * each with the URL for a later get or post.
 */
using System.Net.Http;
using System.Text;
using CommonCommunicationUtility;
using Pritatro.Common.Communication.PCR.Models;

namespace Pritatro.Common.Communication.PCR.Requests
{
    /// <summary>
    /// POST api/v1/jobs with a JSON job descriptor: the unit answers with the job's files.
    /// </summary>
    public class PostJobDescriptorRequest : HttpPcrMessageBase
    {
        public PostJobDescriptorRequest(string jobDescriptor)
            : base(HttpMethod.Post, "api/v1/jobs")
        {
            RequestMessage.Content = new StringContent(jobDescriptor, Encoding.UTF8, "application/json");
        }

        public JobDescriptorResponse ResponseData { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            // Reads the body synchronously through .Result before parsing; ResponseData stays null
            // until this runs.
            ResponseData = JSONHelper.Deserialize<JobDescriptorResponse>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
