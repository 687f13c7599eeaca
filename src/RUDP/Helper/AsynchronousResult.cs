using System;
using System.Threading;

namespace Pritatro.Common.Communication.RUDP.Helper
{
    /// <summary>
    /// The result of one Begin/End operation of a connection. The operation's function runs on a
    /// worker thread (FireExecution) or on the caller's thread (Execute); the operation completes
    /// only when someone calls SetAsCompleted or SetAsFailed, or when the function throws. The End
    /// call waits for that, up to a timeout, and otherwise gets the function's own return value.
    /// </summary>
    internal class AsynchronousResult<TArgs, TResult> : IAsyncResult
    {
        public delegate TFuncResult SynFunc<TFuncArgs, TFuncResult>(TFuncArgs args, IAsyncResult asyncResult);

        private readonly SynFunc<TArgs, TResult> _function;
        private readonly TArgs _args;
        private readonly AsyncCallback _callback;
        private readonly object _state;
        private readonly ManualResetEvent _completedEvent = new ManualResetEvent(false);
        private readonly object _lock = new object();

        private TResult _functionResult;
        private TResult _result;
        private Exception _exception;
        private bool _isCompleted;

        public AsynchronousResult(SynFunc<TArgs, TResult> function, TArgs args, AsyncCallback callback, object state)
        {
            _function = function;
            _args = args;
            _callback = callback;
            _state = state;
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _completedEvent; }
        }

        public object AsyncState
        {
            get { return _state; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        /// <summary>
        /// Runs the function on a thread of its own, since it may block (a connect waits for the
        /// handshake, a close for the peer).
        /// </summary>
        public void FireExecution()
        {
            new Thread(Execute) { IsBackground = true, Name = "RUDP operation" }.Start();
        }

        /// <summary>
        /// Runs the function on the calling thread; an exception it throws completes the operation
        /// and is thrown again by FetchResultsFromAsyncOperation.
        /// </summary>
        public void Execute()
        {
            try
            {
                _functionResult = _function(_args, this);
            }
            catch (Exception ex)
            {
                Complete(default(TResult), ex);
            }
        }

        public void SetAsCompleted(TResult result)
        {
            Complete(result, null);
        }

        public void SetAsFailed(TResult result)
        {
            Complete(result, null);
        }

        /// <summary>
        /// Waits for the operation to complete, without limit when timeoutMs is 0 or less. Returns the
        /// result it completed with, or, when the time runs out first, the function's own return
        /// value.
        /// </summary>
        public TResult FetchResultsFromAsyncOperation(int timeoutMs)
        {
            _completedEvent.WaitOne(timeoutMs > 0 ? timeoutMs : Timeout.Infinite);

            lock (_lock)
            {
                if (!_isCompleted)
                {
                    return _functionResult;
                }
                if (_exception != null)
                {
                    throw _exception;
                }
                return _result;
            }
        }

        /// <summary>
        /// The first completion counts; later ones are ignored.
        /// </summary>
        private void Complete(TResult result, Exception exception)
        {
            lock (_lock)
            {
                if (_isCompleted)
                {
                    return;
                }
                _result = result;
                _exception = exception;
                _isCompleted = true;
                _completedEvent.Set();
            }

            _callback?.Invoke(this);
        }
    }
}
