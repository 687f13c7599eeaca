using Pritatro.Common.Communication.CommunicationPipe;

namespace Pritatro.Common.Communication.TLS.TlsPskForAstro
{
    /// <summary>
    /// A TLS-PSK client session over a pipe, for the Astro secure pipe.
    /// </summary>
    public interface ITlsHandler
    {
        /// <summary>
        /// The pipe the records go through.
        /// </summary>
        ICommunicationPipe Pipe { get; }

        /// <summary>
        /// Opens the pipe if it is closed, then handshakes.
        /// </summary>
        void Connect(int timeout);

        /// <summary>
        /// Ends the session and closes the pipe.
        /// </summary>
        void Uninitialize();

        void SendData(byte[] buffer, int start, int length);

        /// <summary>
        /// Reads what has come, up to the end of buffer; returns the count.
        /// </summary>
        int ReceiveData(byte[] buffer, int start, int timeout);

        /// <summary>
        /// Reads until expectedlength bytes have come or the peer closed; returns the count.
        /// </summary>
        int ReceiveData(byte[] buffer, int start, int timeout, int expectedlength);
    }
}
