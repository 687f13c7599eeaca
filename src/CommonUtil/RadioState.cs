namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The life-cycle state of a discovered radio. UNINIT is the default.
    /// </summary>
    public enum RadioState
    {
        UNINIT = 0,
        DISCOVERED,
        Detected,
        PREPARING,
        CLIENT_PRESENT,
        Initializing,
        Prefetching,
        Prefetched,
        Ready,
        Connected,
        LinkConnected,
        Linked,
        Prepared,
        PreparingToUpgrade,
        Reprogramming,
        Programmable,
        Enabled,
        Radio,
        Online,
        Offline,
        BUSY,
        Detached,
        CloneComplete
    }
}
