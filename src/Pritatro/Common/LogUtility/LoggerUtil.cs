using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Pritatro.Common.LogUtility
{
    /// <summary>
    /// Process-wide time stamps for performance logging: SetTimeStampLabel starts the clock for a
    /// label, and a logger's Performance call with the same label reports the time since then.
    /// </summary>
    public static class LoggerUtil
    {
        private static readonly ConcurrentDictionary<string, long> stamps = new ConcurrentDictionary<string, long>();

        /// <summary>
        /// Setting a label again restarts its clock.
        /// </summary>
        public static void SetTimeStampLabel(string labelName)
        {
            stamps[labelName] = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Ends the span of the label; false when the label was never set or was already ended.
        /// </summary>
        internal static bool TryTakeElapsed(string labelName, out TimeSpan elapsed)
        {
            long start;
            if (labelName != null && stamps.TryRemove(labelName, out start))
            {
                elapsed = TimeSpan.FromSeconds((Stopwatch.GetTimestamp() - start) / (double)Stopwatch.Frequency);
                return true;
            }
            elapsed = TimeSpan.Zero;
            return false;
        }
    }
}
