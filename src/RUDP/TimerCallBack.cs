namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Called by a RUDPHighAccurateTimer when it fires; the state is the timer itself.
    /// </summary>
    internal delegate void TimerCallBack(object state);
}
