/*
 * Tracks one operation as an IAsyncResult. It carries an ID, the caller's callback and state, the
 * output or error, and a status that moves through queued and started to completed or canceled.
 * Its driver calls OnQueued, OnStarted, OnOperation and OnCompleted in that order, or OnCanceled
 * instead. Each status change is made under one shared lock, and the matching event is raised
 * after the lock is released. Completion and cancellation both go through Callback, which sets the
 * manual-reset event behind AsyncWaitHandle and IsCompleted and then calls the caller's
 * AsyncCallback; Dispose closes that event and drops every subscriber.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// 操作的计算结果
    /// </summary>
    internal class OperationAsyncResult : IOperationAsyncResult
    {
        /// <summary>
        /// 对象同步
        /// </summary>
        private object m_SyncRoot = new object();

        /// <summary>
        /// 回调
        /// </summary>
        private AsyncCallback m_AsyncCallback;

        /// <summary>
        /// 等待完成
        /// </summary>
        private ManualResetEvent m_ManualResentEvent;

        /// <summary>
        /// 已取消
        /// </summary>
        private EventHandler m_Canceled;


        /// <summary>
        /// 已排队
        /// </summary>
        private EventHandler m_Queued;

        /// <summary>
        /// 已开始
        /// </summary>
        private EventHandler m_Started;

        /// <summary>
        /// 操作
        /// </summary>
        private EventHandler m_Operation;

        /// <summary>
        /// 取消读取
        /// </summary>
        private EventHandler m_CacelReading;

        /// <summary>
        /// 接口名称
        /// </summary>
        private string m_InterfaceName;

        /// <summary>
        /// 是否已销毁
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="operationID">操作ID</param>
        /// <param name="callback">完成回调</param>
        /// <param name="state">状态</param>
        public OperationAsyncResult(string operationID, AsyncCallback callback, object state)
        {
            // A null or empty ID is replaced by a fresh GUID string, so every instance has a
            // non-empty key for the controller's dictionaries. A caller-supplied ID is kept as it
            // is, so two results built with the same ID share one key.
            if (string.IsNullOrEmpty(operationID))
            {
                this.OperationId = Guid.NewGuid().ToString();
            }
            else
            {
                this.OperationId = operationID;
            }

            this.Error = null;
            this.m_AsyncCallback = callback;
            this.AsyncState = state;
            // The event starts unsignaled and only Callback sets it, so waiters block until the
            // operation completes or is canceled.
            this.m_ManualResentEvent = new ManualResetEvent(false);

            //以反射获取接口名 以便于后继查找问题
            StackFrame frame = new StackTrace().GetFrame(1);
            // Frame 1 is the method that called this constructor, so InterfaceName records that
            // caller's method name for trace lines, not the name of this type.
            System.Reflection.MethodBase methodInfo = frame.GetMethod();

            // If the frame yields no method, m_InterfaceName stays null and the trace lines show
            // an empty name.
            if (methodInfo != null)
            {
                this.m_InterfaceName = methodInfo.Name;
            }
        }

        #region IOperationAsyncResult接口实现
        /// <summary>
        /// 接口名称
        /// </summary>
        public string InterfaceName
        {
            get
            {
                return this.m_InterfaceName;
            }
        }

        /// <summary>
        /// 输出参数
        /// </summary>
        public object Output { get; set; }

        /// <summary>
        /// 异常
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// 操作ID
        /// </summary>
        public string OperationId { get; private set; }

        /// <summary>
        /// 异步状态
        /// </summary>
        public AsyncStatus AsyncStatus { get; private set; }
        #endregion

        #region IAsyncResult成员
        /// <summary>
        /// 获取或设置异步状态
        /// </summary>
        public object AsyncState { get; private set; }

        /// <summary>
        /// 获取等待异步完成的等待句柄
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return this.m_ManualResentEvent;
            }
        }

        /// <summary>
        /// 是否异步操作
        /// </summary>
        public bool CompletedSynchronously
        {
            get
            {
                // Always false. Completion is signaled only from Callback, never while the object
                // is being constructed.
                return false;
            }
        }

        /// <summary>
        /// 是否完成异步操作
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                // WaitOne with a zero timeout polls the event without blocking. It returns true
                // once Callback has set the event.
                return this.m_ManualResentEvent.WaitOne(0, false);
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// 已取消
        /// </summary>
        public event EventHandler Canceled
        {
            add
            {
                this.m_Canceled += value;
            }
            remove
            {
                this.m_Canceled -= value;
            }
        }

        /// <summary>
        /// 取消读取
        /// </summary>
        public event EventHandler CancelReading
        {
            add
            {
                this.m_CacelReading += value;
            }
            remove
            {
                this.m_CacelReading -= value;
            }
        }

        /// <summary>
        /// 已开始
        /// </summary>
        public event EventHandler Started
        {
            add
            {
                this.m_Started += value;
            }
            remove
            {
                this.m_Started -= value;
            }
        }

        /// <summary>
        /// 已经排队
        /// </summary>
        public event EventHandler Queued
        {
            add
            {
                this.m_Queued += value;
            }
            remove
            {
                this.m_Queued -= value;
            }
        }

        /// <summary>
        /// 操作
        /// </summary>
        public event EventHandler Operation
        {
            add
            {
                this.m_Operation += value;
            }
            remove
            {
                this.m_Operation -= value;
            }
        }
        #endregion

        #region 函数

        /// <summary>
        /// 排队
        /// </summary>
        public virtual void OnQueued()
        {
            // The lock makes the check and the set one step with respect to OnCanceled and
            // OnCompleted. A late queue notification therefore cannot move a finished or canceled
            // operation back to Queued.
            lock (this.m_SyncRoot)
            {
                if (this.AsyncStatus != AsyncStatus.Completed && this.AsyncStatus != AsyncStatus.Canceled)
                {
                    this.AsyncStatus = AsyncStatus.Queued;
                }                
            }

            // Handlers run outside the lock, so a handler that calls back into this object does
            // not block other status changes.
            if (this.m_Queued != null)
            {
                this.m_Queued(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 开始
        /// </summary>
        public virtual void OnStarted()
        {
            lock (this.m_SyncRoot)
            {
                // This uses the same guard as OnQueued: Completed and Canceled are not
                // overwritten, so a start after a cancel leaves the status at Canceled.
                if (this.AsyncStatus != AsyncStatus.Completed && this.AsyncStatus != AsyncStatus.Canceled)
                {
                    this.AsyncStatus = AsyncStatus.Started;
                }              
            }

             if (this.m_Started != null)
            {
                this.m_Started(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 已取消
        /// </summary>
        public virtual void OnCanceled()
        {
            lock (this.m_SyncRoot)
            {
                // Cancel refuses to overwrite Completed only. A queued or started operation
                // becomes Canceled.
                if (this.AsyncStatus != AsyncStatus.Completed)
                {
                    this.AsyncStatus = AsyncStatus.Canceled;
                }
            }

            // The handle is signaled before the Canceled event is raised, so a thread blocked on
            // AsyncWaitHandle is released even if a handler throws.
            this.Callback();

            if (this.m_Canceled != null)
            {
                this.m_Canceled(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 取消读取
        /// </summary>
        public virtual void OnCancelReading()
        {
            // Unlike the other notifications, this one changes no status. It only tells
            // subscribers to stop reading.
            if (this.m_CacelReading != null)
            {
                this.m_CacelReading(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 完成
        /// </summary>
        public virtual void OnCompleted()
        {
            lock (this.m_SyncRoot)
            {
                // Completion overwrites any status, including Canceled. An operation canceled
                // while its handler runs therefore ends as Completed.
                this.AsyncStatus = AsyncStatus.Completed;
            }

            // Callback sets the wait handle, which releases GetOperationResult, and then calls the
            // caller's AsyncCallback.
            this.Callback();
        }

        /// <summary>
        /// 操作
        /// </summary>
        public virtual void OnOperation()
        {
            if (this.m_Operation != null)
            {
                // The trace lines are written only when a handler is attached. The console
                // foreground colour is switched to green around each trace call and reset
                // afterwards.
                Console.ForegroundColor = ConsoleColor.Green;
                TraceLogger.Instance.WriteVerbose("Started call the interface <{0}><{1}>", this.m_InterfaceName, this.OperationId);
                Console.ResetColor();

                // The handler runs on the calling thread. An exception it throws propagates out
                // and skips the end trace; the controller's worker catches it and stores it in
                // Error.
                this.m_Operation(this, EventArgs.Empty);

                Console.ForegroundColor = ConsoleColor.Green;
                TraceLogger.Instance.WriteVerbose("Ended call the interface <{0}><{1}>", this.m_InterfaceName, this.OperationId);
                Console.ResetColor();
            }
        }

        /// <summary>
        /// 回调
        /// </summary>
        private void Callback()
        {
            // The event is set before the callback runs. Code inside the callback that waits on
            // the handle or reads IsCompleted therefore sees the operation as finished.
            this.m_ManualResentEvent.Set();

            if (this.m_AsyncCallback != null)
            {
                this.m_AsyncCallback(this);
            }
        }
        #endregion

        #region IDisposable成员
        /// <summary>
        /// 已销毁
        /// </summary>
        private EventHandler m_Disposed;
        /// <summary>
        /// 已销毁
        /// </summary>
        public event EventHandler Disposed
        {
            add
            {
                this.m_Disposed += value;
            }

            remove
            {
                this.m_Disposed -= value;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // The flag makes repeat calls do nothing. It is set in finally, so a first
                // disposal that failed is not attempted again.
                if (!this.m_IsDisposed)
                {
                    if (disposing)
                    {
                        // From here on AsyncWaitHandle returns null, so waiters must finish
                        // waiting before the result is disposed.
                        this.m_ManualResentEvent.Close();
                        this.m_ManualResentEvent = null;
                        this.AsyncState = null;

                        // Disposed handlers are raised once and then cleared, before the other
                        // subscriber lists are dropped.
                        if (this.m_Disposed != null)
                        {
                            this.m_Disposed(this, EventArgs.Empty);
                            this.m_Disposed = null;
                        }

                        this.m_Started = null;
                        this.m_Queued = null;
                        this.m_Canceled = null;
                        this.m_Operation = null;
                        this.m_CacelReading = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during cleanup is logged by its message only and is swallowed, so
                // Dispose does not throw it.
                TraceLogger.Instance.WriteError(ex.Message);
            }
            finally
            {
                this.m_IsDisposed = true;
            }
        }
        #endregion
    }
}
