namespace Pritatro.Common.Communication.CommochipConstants
{
    /// <summary>
    /// Priority a switch-over pipe is opened with; the switch-over manager passes it to OpenPort,
    /// where 0 means the pipe waits for its connection without a time limit.
    /// </summary>
    public enum RadioXcmpPriority
    {
        DefaultPriority = 0
    }
}
