using System.Text;

namespace Pritatro.Common.Communication.PCRRemoteProgramming
{
    /// <summary>
    /// Constants of PCR remote programming: the proxy connect request, the P2P accept waits and
    /// the remote login. Timeouts are in milliseconds.
    /// </summary>
    public static class PCRRPConstants
    {
        /// <summary>
        /// The peer's answer to a proxy connect request.
        /// </summary>
        public enum ProxyResponse
        {
            RSP_OK = 0,
            RSP_MOTStartTLS = 1,
            RSP_Busy = 2,
            RSP_Failed = 3,
            RSP_Refused = 4,
            RSP_STARTTLS = 5,
        }

        /// <summary>
        /// Proxy connection type: the peer connects back over TCP.
        /// </summary>
        public const byte PROXY_TCP = 0x01;

        /// <summary>
        /// Wait for the peer to connect back after a proxy connect request.
        /// </summary>
        public const uint ACCEPT_TIMEOUT = 30000;

        /// <summary>
        /// Wait for the peer to connect back after it has switched to RP mode (it restarts its link).
        /// </summary>
        public const uint ACCEPT_RP_TIMEOUT = 60000;

        public const int RPOpenPortTimeout = 30000;

        public const int RPReceiveTimeout = 10000;

        public const int RPWriteProgressUpdateTimeout = 5000;

        /// <summary>
        /// Remote login; placeholders, as the code's own values are not here.
        /// </summary>
        public const string REMOTE_USERNAME = "rpuser";

        public const string REMOTE_DEFAULT_PASSWORD = "placeholder";

        /// <summary>
        /// Server certificate file (under Metadata/PCR) and its password for the P2P TLS server;
        /// the FTX pair is for the PCR family. The code keeps these values hidden and they are not
        /// here, so they are empty: no certificate ships, and the certificate branch fails on the
        /// missing file.
        /// </summary>
        public static readonly byte[] SSLCERT = new byte[0];

        public static readonly byte[] SSLPSWD = new byte[0];

        public static readonly byte[] SSLCERTFTX = new byte[0];

        public static readonly byte[] SSLPSWDFTX = new byte[0];

        /// <summary>
        /// The text of one of the byte values above.
        /// </summary>
        public static string RetrieveASCIIString(byte[] encoded)
        {
            return Encoding.ASCII.GetString(encoded);
        }
    }
}
