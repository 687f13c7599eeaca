/*
 * Turns each logging call into one formatted line and sends it through Write to
 * System.Diagnostics.Trace and to the logger's appenders. The public members differ in the level
 * they pick (INFO for UserOperation and Performance, caller-chosen for events), in whether they
 * format arguments, and in whether they append an exception or a log file suffix. Performance
 * lines take and end a time stamp held by LoggerUtil, which is process-wide, so a label is shared
 * across all loggers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// The logger LogManager hands out. Each line goes to System.Diagnostics.Trace, with the level as
    /// its category, and to every appender added to the logger.
    /// </summary>
    public class Logger : ILog
    {
        /// <summary>
        /// Fixed for the logger's life; used as the trace source and passed to every appender.
        /// </summary>
        private readonly string name;
        /// <summary>
        /// Guarded by locking the list itself, since AddAppender and Write can run on different
        /// threads.
        /// </summary>
        private readonly List<IAppender> appenders = new List<IAppender>();

        /// <summary>
        /// Internal, so code outside the assembly gets loggers only from LogManager.GetLogger,
        /// which keeps one per name.
        /// </summary>
        internal Logger(string name)
        {
            this.name = name;
        }

        public void Debug(string message)
        {
            this.Write(LoggingLevel.DEBUG, null, message);
        }

        public void Debug(string format, params object[] message)
        {
            this.Write(LoggingLevel.DEBUG, null, Format(format, message));
        }

        /// <summary>
        /// Not part of ILog; reachable through the Logger type that LogManager returns.
        /// </summary>
        public void Debug(Exception e, string message)
        {
            this.Write(LoggingLevel.DEBUG, null, WithException(message, e));
        }

        /// <summary>
        /// The error id (for example a CommonException's ErrorId) is shown in brackets before the
        /// message.
        /// </summary>
        public void Debug(Exception e, string errorId, string message)
        {
            this.Write(LoggingLevel.DEBUG, null, WithException(string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", errorId, message), e));
        }

        public void Error(string message)
        {
            this.Write(LoggingLevel.ERROR, null, message);
        }

        public void Error(string format, params object[] message)
        {
            this.Write(LoggingLevel.ERROR, null, Format(format, message));
        }

        public void Error(Exception e, string message)
        {
            this.Write(LoggingLevel.ERROR, null, WithException(message, e));
        }

        public void Error(Exception e, string format, params object[] message)
        {
            this.Write(LoggingLevel.ERROR, null, WithException(Format(format, message), e));
        }

        public void UserOperation(string message)
        {
            this.Write(LoggingLevel.INFO, null, message);
        }

        public void UserOperation(string format, params object[] message)
        {
            this.Write(LoggingLevel.INFO, null, Format(format, message));
        }

        public bool CanLogPerformance()
        {
            // Always true, so callers never skip building performance messages.
            return true;
        }

        public void Performance(string stampName, string message)
        {
            // With no arguments Format keeps the message as it is, so braces in it are not read as
            // placeholders.
            this.PerformanceEx(null, stampName, message);
        }

        public void Performance(string stampName, string format, params object[] message)
        {
            this.PerformanceEx(null, stampName, format, message);
        }

        public void SetTimeStampLabel(string labelName)
        {
            LoggerUtil.SetTimeStampLabel(labelName);
        }

        public void AddAppender(IAppender appender)
        {
            lock (this.appenders)
            {
                this.appenders.Add(appender);
            }
        }

        public void EventInfo(string message)
        {
            this.WriteEventEntry(message, LoggingLevel.INFO);
        }

        public void EventWarning(string message)
        {
            this.WriteEventEntry(message, LoggingLevel.WARNING);
        }

        public void EventError(string message)
        {
            this.WriteEventEntry(message, LoggingLevel.ERROR);
        }

        public void WriteEventEntry(string content, LoggingLevel level = LoggingLevel.ERROR)
        {
            this.Write(level, null, "Event: " + content);
        }

        public void WriteEventEntry(Exception e, LoggingLevel level = LoggingLevel.ERROR)
        {
            // Concatenation uses the exception's ToString, so its type, message and stack trace
            // are all logged.
            this.Write(level, null, "Event: " + e);
        }

        public void DebugEx(string logFileSuffix, string format, params object[] message)
        {
            this.Write(LoggingLevel.DEBUG, logFileSuffix, Format(format, message));
        }

        public void ErrorEx(Exception e, string logFileSuffix, string format, params object[] message)
        {
            this.Write(LoggingLevel.ERROR, logFileSuffix, WithException(Format(format, message), e));
        }

        public void ErrorEx(string logFileSuffix, string format, params object[] message)
        {
            this.Write(LoggingLevel.ERROR, logFileSuffix, Format(format, message));
        }

        /// <summary>
        /// Reports the time since LoggerUtil.SetTimeStampLabel(stampName) and ends that span; a
        /// stamp that was never set is reported without a time.
        /// </summary>
        public void PerformanceEx(string logFileSuffix, string stampName, string format, params object[] message)
        {
            TimeSpan elapsed;
            // TryTakeElapsed removes the label, so a second call with the same stamp reports "no
            // time stamp" until the label is set again. Example: 1.23456 s elapsed prints "1.235
            // s", giving "Performance [Load] 1.235 s done".
            string span = LoggerUtil.TryTakeElapsed(stampName, out elapsed)
                ? string.Format(CultureInfo.InvariantCulture, "{0:0.000} s", elapsed.TotalSeconds)
                : "no time stamp";
            this.Write(LoggingLevel.INFO, logFileSuffix, string.Format(CultureInfo.InvariantCulture, "Performance [{0}] {1} {2}", stampName, span, Format(format, message)));
        }

        public void UserOperationEx(string logFileSuffix, string format, params object[] message)
        {
            this.Write(LoggingLevel.INFO, logFileSuffix, Format(format, message));
        }

        /// <summary>
        /// A format without arguments is taken as the text itself, so braces in it are kept.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            // With arguments, a placeholder beyond the array length makes string.Format throw a
            // FormatException to the caller.
            return (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }

        private static string WithException(string message, Exception e)
        {
            return message + Environment.NewLine + e;
        }

        /// <summary>
        /// The source is the logger name, followed by the log file suffix when one is given.
        /// </summary>
        private void Write(LoggingLevel level, string logFileSuffix, string message)
        {
            // Example: logger "Default" with suffix "COM3" gives source "Default.COM3"; a null or
            // empty suffix gives just "Default".
            string source = string.IsNullOrEmpty(logFileSuffix) ? this.name : this.name + "." + logFileSuffix;
            // Local time to the millisecond, managed thread id in brackets, then source and
            // message; the level name (DEBUG, INFO, WARNING, ERROR) is the trace category.
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, Environment.CurrentManagedThreadId, source, message), level.ToString());
            IAppender[] targets;
            lock (this.appenders)
            {
                // Copying under the lock lets appenders run without holding it, so an appender
                // added meanwhile cannot change the list being iterated.
                targets = this.appenders.ToArray();
            }
            foreach (IAppender appender in targets)
            {
                // Appenders get the logger name without the suffix and the bare message without
                // time or thread; an appender that throws stops the remaining ones and the
                // exception reaches the logging caller.
                appender.Append(this.name, level, message);
            }
        }
    }
}
