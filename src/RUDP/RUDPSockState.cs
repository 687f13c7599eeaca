namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// State of a connection; OPEN is the connected state.
    /// </summary>
    public enum RUDPSockState
    {
        CLOSE,
        CLOSE_WAIT,
        OPEN,
        SOCKSTATE_CONNECTED = OPEN,
        SYN_SENT,
        LISTEN,
        SYN_RCVD
    }
}
