namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The RP state an AT-driven radio is told to take (RP_SETSTATE): ready, or entering normal
    /// mode.
    /// </summary>
    public enum RPDeivceState
    {
        RP_OK = 0,
        RP_ENTERINGNORMAL = 1
    }
}
