namespace Pritatro.Common.Communication.AmpRequest.Models
{
    /// <summary>
    /// What the radio does when a step of the job fails.
    /// </summary>
    public enum JobAction
    {
        StopOnFailure,
        Retry,
    }
}
