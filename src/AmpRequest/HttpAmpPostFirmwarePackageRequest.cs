/*
 * Reads a firmware package file whole and posts it as a zip to the radio's files path, under the
 * firmware package name from JobDescriptorFactory.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Pritatro.Common.Communication.Utils;

namespace Pritatro.Common.Communication.AmpRequest
{
    /// <summary>
    /// Posts the firmware package file a firmware job names to the radio.
    /// </summary>
    public class HttpAmpPostFirmwarePackageRequest : HttpAmpMessageBase
    {
        /// <summary>
        /// AmpApSequenceManager posts this after the firmware job descriptor and before the
        /// configuration package.
        /// </summary>
        public HttpAmpPostFirmwarePackageRequest(string packageFilePath)
            : base(HttpMethod.Post, HttpAmpPostConfigPackageRequest.FilesUri + JobDescriptorFactory.FirmwarePackageFileName)
        {
            // The file is read when the request is built, so a missing path fails before anything
            // is sent.
            RequestMessage.Content = new ByteArrayContent(File.ReadAllBytes(packageFilePath));
            RequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
        }
    }
}
