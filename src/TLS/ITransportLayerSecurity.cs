using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Pritatro.Common.Communication.Security;

namespace Pritatro.Common.Communication.TLS
{
    /// <summary>
    /// A TLS session over a communication pipe: the records go through the pipe's SendData and
    /// ReceiveData. Set the versions and the materials, then Connect as a client or Accept as a
    /// server; the data calls then carry application data.
    /// </summary>
    public interface ITransportLayerSecurity
    {
        /// <summary>
        /// Uses this one version; with fallback the client marks its hello as a fallback retry.
        /// </summary>
        void SetProtocolVersion(TlsProtocolVersion version, bool fallback);

        /// <summary>
        /// Uses the versions from minVersion to maxVersion; encryptThenMac offers (client) or
        /// allows (server) encrypt-then-MAC.
        /// </summary>
        void SetProtocolVersion(TlsProtocolVersion minVersion, TlsProtocolVersion maxVersion, bool fallback, bool encryptThenMac);

        /// <summary>
        /// The PSKs and certificates the handshake may use.
        /// </summary>
        void Initialize(List<AuthenticationMaterials> materials);

        /// <summary>
        /// Handshakes as a client with the cipher suites of cipherMode (SecurityCipherMode values,
        /// one or several). A failure goes through the handler when one is given.
        /// </summary>
        void Connect(int cipherMode, SecurityExceptionHandler handler);

        /// <summary>
        /// Handshakes as a server with the cipher suites of cipherMode.
        /// </summary>
        void Accept(int cipherMode, SecurityExceptionHandler handler);

        /// <summary>
        /// Sends length bytes from the start of buffer; returns the count sent.
        /// </summary>
        int SendData(byte[] buffer, int length);

        /// <summary>
        /// Reads up to length bytes into buffer; returns the count read, 0 once the peer closed.
        /// </summary>
        int ReceiveData(byte[] buffer, int length);

        /// <summary>
        /// Sends as above; false when the timeout passed first.
        /// </summary>
        bool SendData(byte[] buffer, int length, TimeSpan timeout, CancellationToken cancellationToken);

        /// <summary>
        /// Reads as above in a task; completed tells whether it ended within the timeout.
        /// </summary>
        Task<int> ReceiveData(byte[] buffer, int length, TimeSpan timeout, CancellationToken cancellationToken, out bool completed);

        /// <summary>
        /// Sends the content; false when the timeout passed first.
        /// </summary>
        bool CopyData(HttpContent content, TimeSpan timeout);

        /// <summary>
        /// Closes the session (close_notify); the pipe stays as it is.
        /// </summary>
        void Uninitialize();
    }
}
