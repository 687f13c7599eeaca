using System;
using System.Collections.Generic;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using CommonCommunicationError;

namespace Pritatro.Common.Communication.RUDP
{
    /// <summary>
    /// Drives every registered RUDPHighAccurateTimer from one 100 ms tick. It uses a dedicated
    /// highest-priority thread when the performance counter is available, and otherwise a
    /// thread-pool Timer.
    /// </summary>
    internal class RUDPTimerController : IDisposable
    {
        private const int RUDP_TIMER_BASE_UNIT_IN_MS = 100;

        private readonly List<RUDPHighAccurateTimer> _rudpTimerList;

        private readonly long clockFrequency;
        private readonly ReaderWriterLockSlim _rudpTimerLock;
        private Thread _timerThread;
        private Timer _timer;

        public RUDPTimerController()
        {
            _rudpTimerList = new List<RUDPHighAccurateTimer>();
            _rudpTimerLock = new ReaderWriterLockSlim();

            // If the frequency query succeeds, _timer stays null, and otherwise _timerThread does.
            // Start and Pause branch on these nulls to tell the two modes apart.
            if (NativeMethods.QueryPerformanceFrequency(out clockFrequency))
            {
                _timerThread = new Thread(ThreadProc);
                _timerThread.Name = "RUDPHighAccurateTimer";
                _timerThread.Priority = ThreadPriority.Highest;
            }
            else
            {
                // The fallback Timer starts ticking immediately, even before Start is called.
                _timer = new Timer(TimerProc, this, 0, RUDP_TIMER_BASE_UNIT_IN_MS);
            }
        }

        /// <summary>
        /// Register a new timer to RUDP Timer Controller.
        /// </summary>
        /// <param name="timer"></param>
        public void RegisterTimer(RUDPHighAccurateTimer timer)
        {
            _rudpTimerLock.EnterWriteLock();
            try
            {
                _rudpTimerList.Add(timer);
            }
            finally
            {
                _rudpTimerLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Unregister a timer with RUDP Timer Controller.
        /// </summary>
        /// <param name="timer"></param>
        private void UnregisterTimer(RUDPHighAccurateTimer timer)
        {
            _rudpTimerLock.EnterWriteLock();
            try
            {
                _rudpTimerList.Remove(timer);
            }
            finally
            {
                _rudpTimerLock.ExitWriteLock();
            }
        }

        private bool running = true;

        /// <summary>
        /// Start the schedule thread or timer.
        /// </summary>
        public void Start()
        {
            running = true;

            // Pause disposes the fallback timer, so a Start after it makes a new one.
            if (_timerThread == null && _timer == null)
            {
                _timer = new Timer(TimerProc, this, 0, RUDP_TIMER_BASE_UNIT_IN_MS);
            }

            if (_timer != null)
            {
                _timer.Change(0, RUDP_TIMER_BASE_UNIT_IN_MS);
            }
            else if (!_timerThread.IsAlive)
            {
                // A Thread can be started only once, so one that has ended is replaced. One still
                // in its last pass goes on, as running is set again.
                if (_timerThread.ThreadState != ThreadState.Unstarted)
                {
                    _timerThread = new Thread(ThreadProc) { Name = _timerThread.Name, Priority = ThreadPriority.Highest };
                }
                _timerThread.Start();
            }
        }

        /// <summary>
        /// Pause the schedule thread.
        /// </summary>
        private void Pause()
        {
            // Clearing running ends the ThreadProc loop after its current pass.
            running = false;
            if (_timer != null)
            {
                // The fallback timer is disposed and set to null; Start makes a new one.
                _timer.Change(-1, RUDP_TIMER_BASE_UNIT_IN_MS);
                _timer.Dispose();
                _timer = null;
            }
            else
            {
                try
                {
                    var val = _timerThread.IsAlive;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stopping the schedule thread and all registered timers.
        /// </summary>
        public void Stop()
        {
            Pause();
            // The timer list is enumerated without taking the lock.
            _rudpTimerList.ForEach(tt => tt.Stop());
        }

        private void ThreadProc()
        {
            while (running)
            {
                // Sleeps what is left of the 100 ms tick after this pass, in milliseconds.
                var startTime = RUDPHighAccurateTimer.CurrentMicroSeconds;

                TimerProc(this);
                var passed = (RUDPHighAccurateTimer.CurrentMicroSeconds - startTime) / RUDPConstants.RUDP_TIMER_UNIT;
                if (RUDP_TIMER_BASE_UNIT_IN_MS > passed)
                {
                    Thread.Sleep((int)(RUDP_TIMER_BASE_UNIT_IN_MS - passed));
                }
            }
        }

        // The timer callback procedure according to RUDP Limited Java Implementation.
        // According to the Common Communication Specifications the Timer is executed
        // every 0.1s.
        private void TimerProc(object state)
        {
            if (running)
            {
                var currentTickCount = RUDPHighAccurateTimer.CurrentMicroSeconds;
                _rudpTimerLock.EnterReadLock();
                try
                {
                    // Holding the read lock means registration waits until this pass has finished.
                    foreach (var rudpTimer in _rudpTimerList)
                    {
                        rudpTimer.CheckForTick(currentTickCount);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    _rudpTimerLock.ExitReadLock();
                }
            }
        }

        private static bool GetTick(out long currentTickCount)
        {
            if (!NativeMethods.QueryPerformanceCounter(out currentTickCount))
            {
                throw new CommonCommunicationException(
                    CommonCommunicationErrorCode.CCC_RUDP_TIMER_ExceptionInHiresTime);
            }
            return true;
        }


        //IDisposable
        bool m_IsDisposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!m_IsDisposed)
            {
                if (disposing)
                {
                    // The timer thread ends before the lock it takes is disposed.
                    Pause();
                    if (_timerThread != null && _timerThread.IsAlive)
                    {
                        _timerThread.Join();
                    }
                    _timer?.Dispose();
                    _rudpTimerLock.Dispose();
                }
                m_IsDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
