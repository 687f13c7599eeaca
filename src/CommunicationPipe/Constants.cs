using System.Linq;
namespace Pritatro.Common.Communication.CommunicationPipe
{
    /// <summary>
    /// Timeouts below are in milliseconds.
    /// </summary>
    public static class Constants
    {
        #region Consts

        /// <summary>
        /// Default read time-out for generic reads
        /// </summary>
        internal const int DefaultReceiveTimeout = 2000;

        /// <summary>
        /// Default Open time-out 
        /// </summary>
        internal const int DefaultOpenTimeout = 5000;

        /// <summary>
        /// Encryption flag : NO_ENCRYPT
        /// </summary>
        public const byte NO_ENCRYPT = 0x00;

        /// <summary>
        /// Encryption flag : ENCRYPT
        /// </summary>
        public const byte ENCRYPT = 0x01;

        /// <summary>
        /// Encryption flag : TLS_1_2_VID
        /// </summary>
        public const byte TLS_1_2_VID = 0x02;

        /// <summary>
        /// Max retry count, but only for the "SEC" transport.
        /// </summary>
        public const int MaxRetries = 3;

        /// <summary>
        /// Constant BRDCAST_TIMEOUT decalred
        /// </summary>
        internal const int BRDCAST_TIMEOUT = 0x64; // in msecs: timeout to wait for BROADCAST read

        /// <summary>
        /// Constant DEFAULT_TIMEOUT declared
        /// </summary>
        internal const int DEFAULT_TIMEOUT = 0x64; // in msecs: default timeout

        /// <summary>
        /// Constant ADDITIONAL_ACK_TIMEOUT declared
        /// </summary>
        internal const int ADDITIONAL_ACK_TIMEOUT = 400; // this additional timeout is added to wait for broadcast ack from firmware, the bradcast may take up to 400ms. -- For BJN TL where telnet is not available
        /// <summary>
        /// With BRDCAST_TIMEOUT at 100 ms, each broadcast receive plus this 50 ms gap takes about
        /// 150 ms per step.
        /// </summary>
        internal const int BRDCAST_POLL_TIMER = 50; // ms to wait between sequential receives during a broadcast scan

        /// <summary>
        /// The radios' ports the creators connect to (a device's ConnectionInfo.Location overrides
        /// the Astro ones): TCP (XNL), FxP over UDP, reliable UDP for OTAP and for switch-over.
        /// </summary>
        public const int RadioTCPPort = 8002;

        public const int AstroRadioOtapPort = 8002;

        public const int AstroRadioWifiPort = 8002;

        public const int RadioFxpPort = 4005;

        public const int RadioOtapPort = 4001;

        public const int RadioOtapSwitchOverPort = 4003;

        #endregion


        /// <summary>
        /// Members after None count up from 1 in declaration order.
        /// </summary>
        public enum NLOptions
        {
            None=0,
            XNL_TRANSPORT,          // Next Layer = XNL
            RNL_TRANSPORT,          // Next Layer = RNL
            RPProxyBroadcastTunnel = XNL_TRANSPORT,     // remote programming, normal operations through the proxy (XNL over the framed P2P pipe)
            RemoteProgrammingSubTunnel = RNL_TRANSPORT, // remote programming, update operations (RNL over the validated P2P pipe)
            NLOpt_RemoteProgrammingOpen = RPProxyBroadcastTunnel,
            NLOpt_ClientWriteMessage = RemoteProgrammingSubTunnel,
        }
    }
}
