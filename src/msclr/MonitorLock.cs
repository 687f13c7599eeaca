/*
 * Wraps Monitor so that one object can be entered and left through an instance that records in
 * _isLocked whether it holds the lock, and Dispose releases the lock. The constructor waits
 * without limit, so a new instance starts locked; Exit and the acquire methods can then release
 * and retake it. _isLocked is passed by reference to Monitor.TryEnter, so it becomes true only
 * when entry succeeds. Every acquire path checks it first, so a repeated call while the lock is
 * held does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace msclr
{
    /// <summary>
    /// This class provides an easy way to lock/unlock an object.
    /// The lock is released when the instance is disposed.
    /// </summary>
    internal class MonitorLock : IDisposable
    {
        private object _obj;
        private bool _isLocked;

        public MonitorLock(object obj)
        {
            _obj = obj;
            _isLocked = false;
            // Passing -1 means an infinite timeout, so the constructor blocks until the lock is
            // free and only returns while holding it.
            this.Acquire(-1);
        }

        public bool IsLocked()
        {
            return _isLocked;
        }

        public string LockStatusText()
        {
            // When the lock is held this returns StringDefaults.EmptyString, and otherwise it
            // returns null.
            string text;
            if (_isLocked)
                text = StringDefaults.EmptyString;
            else
                text = StringDefaults.NullString;
            return text;
        }

        public void Acquire(TimeSpan timeout)
        {
            if (!_isLocked)
            {
                // On timeout _isLocked stays false and the exception Marshal builds from the given
                // HRESULT is thrown, whereas TryAcquire returns false in this case.
                Monitor.TryEnter(_obj, timeout, ref _isLocked);
                if (!_isLocked)
                    throw Marshal.GetExceptionForHR(unchecked((int)0x80070102));
            }
        }

        public void Enter()
        {
            if (!_isLocked)
            {
                Monitor.TryEnter(_obj, -1, ref _isLocked);
                if (!_isLocked)
                    throw Marshal.GetExceptionForHR(unchecked((int)0x80070102));
            }
        }

        public void Acquire(int _timeout)
        {
            if (!_isLocked)
            {
                Monitor.TryEnter(_obj, _timeout, ref _isLocked);
                if (!_isLocked)
                    throw Marshal.GetExceptionForHR(unchecked((int)0x80070102));
            }
        }

        public bool TryAcquire(TimeSpan timeout)
        {
            if (!_isLocked)
            {
                Monitor.TryEnter(_obj, timeout, ref _isLocked);
                if (!_isLocked)
                    return false;
            }

            return true;
        }

        public bool TryAcquire(int _timeout)
        {
            if (!_isLocked)
            {
                Monitor.TryEnter(_obj, _timeout, ref _isLocked);
                if (!_isLocked)
                    return false;
            }

            return true;
        }

        public void Exit()
        {
            // The guard makes Exit and Dispose safe to call more than once, since Monitor.Exit
            // runs only while this instance holds the lock.
            if (_isLocked)
            {
                Monitor.Exit(_obj);
                _isLocked = false;
            }
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (disposing)
            {
                Exit();
            }
        }

        public void Dispose()
        {
            Dispose2(true);
            GC.SuppressFinalize(this);
        }
    }
}   // namespace msclr
