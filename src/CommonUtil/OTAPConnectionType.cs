namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The link an over-the-air programmed radio is reached on: Wi-Fi or wired (from the radio's
    /// default gateway attachment), an AMP radio, or a password-protected link that opens with a
    /// TLS handshake.
    /// </summary>
    public enum OTAPConnectionType
    {
        Unknown = 0,
        Wifi,
        Wired,
        Amp,
        Password
    }
}
