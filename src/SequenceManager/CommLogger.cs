/*
 * Wraps the shared logging facility so that each message written through a CommLogger is prefixed
 * with a location line naming the object that logs it. CommLoggerManager builds the wrappers. Each
 * logging call looks up the named logger from LogManager again, builds the prefix from the stored
 * caller, and forwards the combined text. The Ex variants forward their arguments without the
 * location prefix, and CanLogPerformance and SetTimeStampLabel pass straight through.
 */
namespace Pritatro.Common.Communication.SequenceManager
{
    using Pritatro.Common.LogUtility;
    using System;

    public class CommLogger : Pritatro.Common.LogUtility.ILog
    {
        /// <summary>
        /// Object whose location is prepended to messages. It may be null, which gives the Unknown
        /// location, and it is not reassigned after construction.
        /// </summary>
        private object _caller;
        /// <summary>
        /// Name looked up in LogManager on every call; the logger itself is not cached here.
        /// </summary>
        private string _loggerName = string.Empty;

        public CommLogger(object caller, string loggerName)
        {
            this._caller = caller;
            this._loggerName = loggerName;
        }

        public void Debug(string message)
        {
            (LogManager.GetLogger(this._loggerName)).Debug(string.Format("{0}{1}", this.CallerToString(this._caller), message));
        }

        /// <summary>
        /// The prefix is joined to the format string rather than to the formatted text, so the
        /// underlying logger applies the arguments to the combined string; for example
        /// "[Location:X]\r\n" and "id={0}" become "[Location:X]\r\nid={0}".
        /// </summary>
        public void Debug(string format, params object[] message)
        {
            (LogManager.GetLogger(this._loggerName)).Debug(string.Format("{0}{1}", this.CallerToString(this._caller), format), message);
        }

        public void Error(string message)
        {
            (LogManager.GetLogger(this._loggerName)).Error(string.Format("{0}{1}", this.CallerToString(this._caller), message));
        }

        public void Error(string format, params object[] message)
        {
            (LogManager.GetLogger(this._loggerName)).Error(string.Format("{0}{1}", this.CallerToString(this._caller), format), message);
        }

        /// <summary>
        /// The exception goes to the underlying logger as its own argument; only the message text
        /// gets the prefix.
        /// </summary>
        public void Error(Exception e, string message)
        {
            (LogManager.GetLogger(this._loggerName)).Error(e, string.Format("{0}{1}", this.CallerToString(this._caller), message));
        }

        public void Error(Exception e, string format, params object[] message)
        {
            (LogManager.GetLogger(this._loggerName)).Error(e, string.Format("{0}{1}", this.CallerToString(this._caller), format), message);
        }

        public void UserOperation(string message)
        {
            (LogManager.GetLogger(this._loggerName)).UserOperation(string.Format("{0}{1}", this.CallerToString(this._caller), message));
        }

        public void UserOperation(string format, params object[] message)
        {
            (LogManager.GetLogger(this._loggerName)).UserOperation(string.Format("{0}{1}", this.CallerToString(this._caller), format), message);
        }

		#region ILog Members


		public bool CanLogPerformance()
		{
			return (LogManager.GetLogger(this._loggerName )).CanLogPerformance();
		}

		#endregion
        /// <summary>
        /// stampName is forwarded untouched; only the message carries the location.
        /// </summary>
        public void Performance(string stampName, string message)
        {
            (LogManager.GetLogger(this._loggerName)).Performance(stampName, string.Format("{0}{1}", this.CallerToString(this._caller), message));
        }

        public void Performance(string stampName, string format, params object[] message)
        {
            (LogManager.GetLogger(this._loggerName)).Performance(stampName, string.Format("{0}{1}", this.CallerToString(this._caller), format), message);
        }

        public void SetTimeStampLabel(string labelName)
        {
            (LogManager.GetLogger(this._loggerName)).SetTimeStampLabel(labelName);
        }

        /// <summary>
        /// Builds a prefix line ending in CRLF. A TetraPhysicalAddressSeqMgr contributes its
        /// profile's PhysicalLocation, any other non-null object contributes its ToString text, and
        /// null gives "[Location:Unknown]".
        /// </summary>
        private string CallerToString(object caller)
        {
            string callerName = string.Empty;
            if (caller != null)
            {
                // The sequence-manager type is tested first so that its physical location is used
                // instead of its ToString output.
                TetraPhysicalAddressSeqMgr seqMgr = caller as TetraPhysicalAddressSeqMgr;
                if (seqMgr != null)
                {
                    callerName = "[Location:" + seqMgr.Profile.PhysicalLocation + "]\r\n";
                }
                else
                {
                    callerName = "[Location:" + caller.ToString() + "]\r\n";
                }
                return callerName;
            }
            return "[Location:Unknown]\r\n";

        }

        public void AddAppender(IAppender appender)
        {
        }
		#region ILog Members


		public void EventInfo(string message)
		{
		}

		public void EventWarning(string message)
		{
		}

		public void EventError(string message)
		{
		}
		
		#endregion

		#region ILog Members

		public void WriteEventEntry(string content, LoggingLevel level = LoggingLevel.ERROR)
		{
		}

		public void WriteEventEntry(Exception e, LoggingLevel level = LoggingLevel.ERROR)
		{
		}

		#endregion

		#region ILog Members


		/// <summary>
		/// Unlike Debug, the Ex methods pass the format and arguments through without the location
		/// prefix.
		/// </summary>
		public void DebugEx(string logFileSuffix, string format, params object[] message)
		{
			LogManager.GetLogger( this._loggerName ).DebugEx( logFileSuffix, format, message );
		}

		public void ErrorEx(Exception e, string logFileSuffix, string format, params object[] message)
		{
			LogManager.GetLogger( this._loggerName ).ErrorEx( e, logFileSuffix, format, message );
		}

		public void ErrorEx(string logFileSuffix, string format, params object[] message)
		{
			LogManager.GetLogger( this._loggerName ).ErrorEx( logFileSuffix, format, message );
		}

		public void PerformanceEx(string logFileSuffix, string stampName, string format, params object[] message)
		{
			LogManager.GetLogger( this._loggerName ).PerformanceEx( logFileSuffix, stampName, format, message );
		}

		public void UserOperationEx(string logFileSuffix, string format, params object[] message)
		{
			LogManager.GetLogger( this._loggerName ).UserOperationEx( logFileSuffix, format, message );
		}

		#endregion
	}

    public static class CommLoggerManager
    {
        /// <summary>
        /// Each call creates a new CommLogger; nothing is cached or shared between callers.
        /// </summary>
        public static CommLogger GetLogger(object caller, string loggerName)
        {
            return new CommLogger(caller, loggerName);
        }

        /// <summary>
        /// The Tetra communication logger (COMM_LOGGER_NAME) for a caller.
        /// </summary>
        public static CommLogger GetLogger(object caller)
        {
            return new CommLogger(caller, Pritatro.Common.Communication.TetraUtility.TetraCommConstants.COMM_LOGGER_NAME);
        }

        public static CommLogger GetLogger(string loggerName)
        {
            // string.Empty is a non-null caller, so the prefix comes out as "[Location:]\r\n"
            // rather than the Unknown form used for null.
            return new CommLogger(string.Empty, loggerName);
        }

    }
}
