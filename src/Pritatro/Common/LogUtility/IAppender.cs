namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// An extra destination for the lines of a logger, added with ILog.AddAppender. Every line the
    /// logger writes to the trace is also handed to each of its appenders.
    /// </summary>
    public interface IAppender
    {
        void Append(string loggerName, LoggingLevel level, string message);
    }
}
