namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// How discovery treats a newly found radio: prepared at once (Synchronized), prefetched
    /// (PermanentMode, Online, SIMPLIFY, depending on the factory) or left to the caller.
    /// </summary>
    public enum WorkMode
    {
        Dynamic = 0,
        Synchronized,
        SYNC_MODE = Synchronized,
        Online,
        PermanentMode,
        SIMPLIFY
    }
}
