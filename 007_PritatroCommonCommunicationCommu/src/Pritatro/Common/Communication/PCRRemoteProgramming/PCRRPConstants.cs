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
        /// Server certificate file (under Metadata/PCR) and its password for the P2P TLS server,
        /// kept encoded; the FTX pair is for the PCR family. Placeholders.
        /// </summary>
        public static readonly byte[] SSLCERT = Encoding.ASCII.GetBytes("rp_server.pfx");

        public static readonly byte[] SSLPSWD = Encoding.ASCII.GetBytes("placeholder");

        public static readonly byte[] SSLCERTFTX = Encoding.ASCII.GetBytes("rp_server_ftx.pfx");

        public static readonly byte[] SSLPSWDFTX = Encoding.ASCII.GetBytes("placeholder");

        /// <summary>
        /// Decodes one of the encoded strings above.
        /// </summary>
        public static string RetrieveASCIIString(byte[] encoded)
        {
            return Encoding.ASCII.GetString(encoded);
        }
    }
}
