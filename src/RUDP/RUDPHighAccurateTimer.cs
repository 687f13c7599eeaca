/*
 * Keeps one deadline on a microsecond clock built from Stopwatch timestamps, and runs a callback
 * when an outside driver passes in a time at or past it. The driver calls CheckForTick with
 * CurrentMicroSeconds. Start and Stop only gate that check, while Reset and each tick move the
 * deadline.
 */
using Pritatro.Common.Communication.CommonUtil;
using System.Diagnostics;

namespace Pritatro.Common.Communication.RUDP
{
    internal class RUDPHighAccurateTimer
    {
        /// <summary>
        /// Stopwatch ticks per microsecond. A Frequency of 10,000,000 gives 10, so a timestamp of
        /// 50,000,000 reads as 5,000,000 microseconds.
        /// </summary>
        private static readonly double _frequency = Stopwatch.Frequency / 1e6;
        private long nextTriggerTick;
        private long triggerCounter;
        private int intervalMs = 1;
        private bool running;
        private readonly TimerCallBack callback;

        public int Interval
        {
            get => intervalMs;
            set => intervalMs = value;
        }

        private bool Running => running;

        public long TriggerCounter => triggerCounter;

        //The Constructor
        public RUDPHighAccurateTimer(string name,
                                     int interval,
                                     TimerCallBack cb)
        {
            intervalMs = interval;
            callback = cb;
        }

        public void Reset()
        {
            // The interval is added straight to microseconds, so 10000 puts the deadline 10 ms
            // ahead. Before any Reset the deadline is 0, so a started timer fires on its first
            // check.
            nextTriggerTick = CurrentMicroSeconds + intervalMs;
        }

        public void CheckForTick(long currentTicks)
        {
            // IMPORTANT: YOU NEED TO KEEP CONTROL OF THE TIMER PRECISION!
            if (running && (currentTicks >= nextTriggerTick))
            {
                OnTick(currentTicks);
            }
        }

        public void Start()
        {
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        public static long CurrentMicroSeconds => (long)(Stopwatch.GetTimestamp() / _frequency);

        private static long CurrentTicks => Stopwatch.GetTimestamp();

        private void OnTick(long currentTicks)
        {
            // The next deadline becomes the tick just handled plus the interval.
            // A Reset inside the callback replaces this deadline.
            nextTriggerTick = currentTicks + intervalMs;

            if (null != callback)
                callback.Invoke(this);
            // The count rises only after the callback returns, so a callback that reads
            // TriggerCounter sees the count from before this tick.
            triggerCounter++;
        }
    }
}
