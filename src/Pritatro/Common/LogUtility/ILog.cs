using System;

namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// A named logger. The Ex members take a log file suffix that names the sub-log (for example the
    /// device path) the line belongs to; Performance lines report the time since the matching
    /// SetTimeStampLabel.
    /// </summary>
    public interface ILog
    {
        void Debug(string message);

        void Debug(string format, params object[] message);

        void Error(string message);

        void Error(string format, params object[] message);

        void Error(Exception e, string message);

        void Error(Exception e, string format, params object[] message);

        void UserOperation(string message);

        void UserOperation(string format, params object[] message);

        bool CanLogPerformance();

        void Performance(string stampName, string message);

        void Performance(string stampName, string format, params object[] message);

        void SetTimeStampLabel(string labelName);

        void AddAppender(IAppender appender);

        void EventInfo(string message);

        void EventWarning(string message);

        void EventError(string message);

        void WriteEventEntry(string content, LoggingLevel level = LoggingLevel.ERROR);

        void WriteEventEntry(Exception e, LoggingLevel level = LoggingLevel.ERROR);

        void DebugEx(string logFileSuffix, string format, params object[] message);

        void ErrorEx(Exception e, string logFileSuffix, string format, params object[] message);

        void ErrorEx(string logFileSuffix, string format, params object[] message);

        void PerformanceEx(string logFileSuffix, string stampName, string format, params object[] message);

        void UserOperationEx(string logFileSuffix, string format, params object[] message);
    }
}
