using System;
using System.Diagnostics;
using System.Globalization;

namespace Pritatro.Common.Communication.CommonUtil
{
    /// <summary>
    /// The library's trace log: one shared instance that writes timestamped lines, tagged with their
    /// level, to System.Diagnostics.Trace.
    /// </summary>
    public sealed class TraceLogger
    {
        private static readonly TraceLogger instance = new TraceLogger();

        private TraceLogger()
        {
        }

        public static TraceLogger Instance
        {
            get
            {
                return instance;
            }
        }

        public void WriteVerbose(string format, params object[] args)
        {
            Write("Verbose", format, args);
        }

        public void WriteInfo(string format, params object[] args)
        {
            Write("Info", format, args);
        }

        public void WriteWarning(string format, params object[] args)
        {
            Write("Warning", format, args);
        }

        public void WriteError(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        /// <summary>
        /// Messages at this level go nowhere: callers use it for traces too frequent to keep, such as
        /// one line for every packet received.
        /// </summary>
        public void WriteVoid(string format, params object[] args)
        {
        }

        /// <summary>
        /// A message without arguments is written as is, so braces in it (exception text, JSON) are
        /// not read as placeholders.
        /// </summary>
        private static void Write(string level, string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, Environment.CurrentManagedThreadId, message), level);
        }
    }
}
