namespace Pritatro.Common.Communication
{
    /// <summary>
    /// Result of a flash step of the Astro flash IO controller.
    /// </summary>
    public enum SequenceManagerResult
    {
        RES_RETURN_STATUS_OK = 0,
        RES_RETURN_STATUS_FAILED = 1,
    }
}
