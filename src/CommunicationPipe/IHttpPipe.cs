using System.Net.Http;

namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// A pipe that carries HTTP requests as bytes: the request head, the content after it, and the
    /// reply in parts (the head, then the chunks of a chunked body).
    /// </summary>
    public interface IHttpPipe
    {
        /// <summary>
        /// Sends a request without content and returns its reply; for a chunked reply, its head.
        /// </summary>
        byte[] RequestData(byte[] buffer, int start, int length, int timeout);

        /// <summary>
        /// Sends the request head and then the content, and returns the reply as above.
        /// </summary>
        byte[] RequestData(byte[] buffer, HttpContent content, int start, int length, int timeout);

        /// <summary>
        /// The rest of a chunked reply, up to its last chunk; null when nothing came.
        /// </summary>
        byte[] ReceiveData();
    }
}
