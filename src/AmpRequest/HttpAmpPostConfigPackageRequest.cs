using System.Net.Http;
using System.Net.Http.Headers;
using Pritatro.Common.Communication.Utils;

namespace Pritatro.Common.Communication.AmpRequest
{
    /// <summary>
    /// Posts a configuration package (the zip PackageGenerator builds) to the radio under the name
    /// its write job names.
    /// </summary>
    public class HttpAmpPostConfigPackageRequest : HttpAmpMessageBase
    {
        /// <summary>
        /// Where the radio takes job files; the package goes under its file name.
        /// </summary>
        public const string FilesUri = "/api/files/";

        public HttpAmpPostConfigPackageRequest(byte[] configPackage)
            : base(HttpMethod.Post, FilesUri + JobDescriptorFactory.ConfigPackageFileName)
        {
            RequestMessage.Content = new ByteArrayContent(configPackage);
            RequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
        }
    }
}
