using System.Diagnostics;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// The high-resolution performance counter the RUDP timers ask for, read through Stopwatch,
    /// which gives the same counter on every OS.
    /// </summary>
    internal static class NativeMethods
    {
        internal static bool QueryPerformanceFrequency(out long frequency)
        {
            frequency = Stopwatch.Frequency;
            return Stopwatch.IsHighResolution;
        }

        internal static bool QueryPerformanceCounter(out long performanceCount)
        {
            performanceCount = Stopwatch.GetTimestamp();
            return true;
        }
    }
}
