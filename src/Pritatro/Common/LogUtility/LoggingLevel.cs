namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// Severity of a log line, from the least to the most severe.
    /// </summary>
    public enum LoggingLevel
    {
        DEBUG,
        INFO,
        WARNING,
        ERROR,
    }
}
