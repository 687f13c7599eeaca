using System;
using System.Net.Http;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Http communications pipe.
    /// </summary>
    public interface IHttpCommPipe : ICommunicationPipe, IDisposable
    {
        /// <summary>
        ///Radio root uri, e.g. https://10.5.0.10
        /// </summary>
        Uri RootUrl { get; }

        /// <summary>
        /// Sends the HTTPS request an reads response. Uses the "Authorization" header for authorization.
        /// </summary>
        /// <param name="request">Request with such configuration as target uri and other related properties. This request must be constructed with "RootUri"</param>
        /// <param name="timeout"></param>
        /// <returns>Response message</returns>
        HttpResponseMessage RequestData(HttpRequestMessage request, int timeout);
    }
}
