namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Where an incoming acknowledgement falls against the packets still waiting for one.
    /// </summary>
    internal enum WindowState
    {
        IN_WINDOW,
        OUT_WINDOW,
        OUT_WINDOW_REPEAT
    }
}
