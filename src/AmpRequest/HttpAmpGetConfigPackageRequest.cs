using System.Net.Http;
using Pritatro.Common.Communication.Utils;

namespace Pritatro.Common.Communication.AmpRequest
{
    /// <summary>
    /// Gets the configuration package a read job has the radio fill under its file name.
    /// </summary>
    public class HttpAmpGetConfigPackageRequest : HttpAmpMessageBase
    {
        public HttpAmpGetConfigPackageRequest()
            : base(HttpMethod.Get, HttpAmpPostConfigPackageRequest.FilesUri + JobDescriptorFactory.ConfigPackageFileName)
        {
        }

        public byte[] ConfigPackage { get; private set; }

        protected override void DecodeResponseContent(HttpResponseMessage response)
        {
            ConfigPackage = response.Content.ReadAsByteArrayAsync().Result;
        }
    }
}
