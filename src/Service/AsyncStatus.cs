namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// State of a queued operation: Unknown until it is queued (and for an id the queue does not
    /// hold), then Queued, Started, and Completed or Canceled.
    /// </summary>
    public enum AsyncStatus
    {
        Unknown,
        Queued,
        Started,
        Canceled,
        Completed
    }
}
