namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Which sections a handshake payload holds: the SYN section, the session parameters, or both.
    /// </summary>
    internal enum HandshakeContent
    {
        SYN_DATA,
        SESSION_PARAMS,
        SYN_WITH_SESSION_PARAMS
    }
}
