using System.Text;

namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Constants of HTTP over the TLS-PSK link to an AMP radio.
    /// </summary>
    public static class HttpTlsPskConstants
    {
        /// <summary>
        /// The end of a chunked body: the CRLF closing the last data chunk and the chunk of size 0.
        /// </summary>
        public static readonly byte[] TailChunk = Encoding.ASCII.GetBytes("\r\n0\r\n\r\n");
    }
}
