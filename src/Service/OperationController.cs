/*
 * Runs operation results on the thread pool and tracks them in two dictionaries keyed by operation
 * ID: one for operations waiting to run, and one for running operations whose ID contains
 * "Read_CP". AddPendingOperation stores an operation, marks it queued and hands it to a pool item.
 * The pool item in Callback removes it from pending and adds it to reading when the ID matches. It
 * then runs OnStarted and OnOperation, keeps any exception as Error, and finishes with
 * OnCompleted. CancelPendingOperation and CancelReadingOperation reach an operation in either
 * stage, and the static GetOperationResult waits on the handle and returns the output or throws
 * the stored error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Pritatro.Common.Communication.CommonUtil;
using Pritatro.Common.CustomException;

namespace Pritatro.Common.Communication.Service
{
    /// <summary>
    /// 操作控制器
    /// </summary>
    internal class OperationController : SingletonBase<OperationController>, IDisposable
    {
        /// <summary>
        /// 排队操作锁
        /// </summary>
        private ReaderWriterLockSlim m_PendingOperationsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// 排队的操作
        /// </summary>
        private Dictionary<string, IOperationAsyncResult> m_PendingOperations = new Dictionary<string, IOperationAsyncResult>();

        /// <summary>
        /// 读取数据的操作锁
        /// </summary>
        private ReaderWriterLockSlim m_ReadingOperationsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// 读取数据操作
        /// </summary>
        private Dictionary<string, IOperationAsyncResult> m_ReadingOperations = new Dictionary<string, IOperationAsyncResult>();

        /// <summary>
        /// 添加排队的操作
        /// </summary>
        /// <param name="asyncResult">操作的计算结果</param>
        public void AddPendingOperation(IOperationAsyncResult asyncResult)
        {
            this.m_PendingOperationsLock.EnterWriteLock();
            try
            {
                // Assigning through the indexer replaces an existing entry with the same ID
                // instead of throwing, so only the newest result stays registered under that ID.
                this.m_PendingOperations[asyncResult.OperationId] = asyncResult;

                Console.ForegroundColor = ConsoleColor.Green;
                TraceLogger.Instance.WriteVerbose("Pending Operations Added <{0}><{1}>", asyncResult.InterfaceName, asyncResult.OperationId);
                Console.ResetColor();
                // The status becomes Queued under the write lock, before the work item exists.
                // Queued handlers also run under this lock, and the lock's default no-recursion
                // policy makes re-entering this lock from a handler throw.
                asyncResult.OnQueued();
            }
            finally
            {
                this.m_PendingOperationsLock.ExitWriteLock();
            }

            //异步线程消息调度
            ThreadPool.QueueUserWorkItem(this.Callback, asyncResult);

            //monitor ThreadPool Info
            int workThreads, completionPortThreads; 
            ThreadPool.GetMaxThreads(out workThreads, out completionPortThreads);
        }

        /// <summary>
        /// 结束异步操作，获取结果
        /// </summary>
        /// <param name="asyncResult">异步结果</param>
        /// <returns>输出参数</returns>
        public static object GetOperationResult(IAsyncResult asyncResult)
        {
            // The argument must be a result from this service. For any other IAsyncResult the cast
            // yields null and the following WaitOne throws.
            IOperationAsyncResult operationResult = asyncResult as IOperationAsyncResult;

            //阻塞等待异步操作完成
            operationResult.AsyncWaitHandle.WaitOne();
            object response = null;
            // A canceled operation returns null without throwing and is not disposed here, because
            // CancelPendingOperation disposes it.
            if (operationResult.AsyncStatus != AsyncStatus.Canceled)
            {
                if (operationResult.Error != null)
                {
                    // Errors that are not already CommonException are wrapped together with the
                    // default error code. Every error thrown from here is therefore a
                    // CommonException.
                    CommonException ex = operationResult.Error as CommonException;
                    if (ex == null)
                    {
                        ex = new CommonException(CommonErrorCode.Default, operationResult.Error);
                    }

                    Console.ForegroundColor = ConsoleColor.Red;
                    TraceLogger.Instance.WriteVerbose(ex.ToString());
                    Console.ResetColor();
                    throw ex;
                }
                else
                {
                    response = operationResult.Output;
                    // The result is disposed only on success. On error, the exception is thrown
                    // before any disposal.
                    operationResult.Dispose();
                }
            }

            return response;
        }

        /// <summary>
        /// 异步回调
        /// </summary>
        /// <param name="state">状态</param>
        private void Callback(object state)
        {
            // The state is the result that AddPendingOperation queued. Its name and ID are
            // captured here for the final trace line.
            IOperationAsyncResult operationResult = state as IOperationAsyncResult;
            string interfaceName = operationResult.InterfaceName;
            string operationId = operationResult.OperationId;
            this.m_PendingOperationsLock.EnterReadLock();
            try
            {
                // A missing entry means the operation was removed, as CancelPendingOperation does.
                // In either case the work is skipped, and no completion is signaled from this
                // path.
                if (operationResult.AsyncStatus == AsyncStatus.Canceled || !this.m_PendingOperations.ContainsKey(operationResult.OperationId))
                {
                    TraceLogger.Instance.WriteVerbose("Pending Operations Callback Not Called Ended " + operationResult.OperationId);
                    return;
                }
            }
            finally
            {
                this.m_PendingOperationsLock.ExitReadLock();
            }

            try
            {
                // The entry is removed before the handlers run. From here on
                // CancelPendingOperation no longer finds the ID, and only CancelReadingOperation
                // can reach the operation.
                this.RemovePendingOperation(operationResult.OperationId);

                //添加到读数据集合
                this.AddReadingOperation(operationResult);

                // Exceptions from the handlers become the result's Error instead of escaping the
                // pool thread. GetOperationResult later rethrows that Error.
                try
                {
                    operationResult.OnStarted();
                    operationResult.OnOperation();
                }
                catch (Exception ex)
                {
                    operationResult.Error = ex;
                }
                finally
                {
                    // OnCompleted runs in finally, so waiters are released even when a handler
                    // threw. The reading entry is removed only after completion is signaled.
                    operationResult.OnCompleted();

                    //从读数据集合中删除
                    this.RemoveReadingOperation(operationResult.OperationId);
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers failures in the bookkeeping steps and in OnCompleted
                // itself, and still stores the exception on the result.
                operationResult.Error = ex;
            }

            Console.ForegroundColor = ConsoleColor.Green;
            TraceLogger.Instance.WriteVerbose("Pending Operations Callback Called Ended <{0}><{1}>", interfaceName, operationId);
            Console.ResetColor();
        }

        /// <summary>
        /// 获取排队操作的状态
        /// </summary>
        /// <param name="operationId">操作ID</param>
        /// <returns>状态</returns>
        private AsyncStatus GetPendingOperationStatus(string operationId)
        {
            // Unknown is returned when the ID is not in the pending dictionary.
            AsyncStatus status = AsyncStatus.Unknown;
            this.m_PendingOperationsLock.EnterReadLock();
            try
            {
                if (this.m_PendingOperations.ContainsKey(operationId))
                {
                    status = this.m_PendingOperations[operationId].AsyncStatus;
                }
            }
            finally
            {
                this.m_PendingOperationsLock.ExitReadLock();
            }

            return status;
        }

        /// <summary>
        /// 中止操作
        /// </summary>
        /// <param name="operationId">操作ID</param>
        /// <returns>返回是否中止</returns>
        public bool CancelPendingOperation(string operationId)
        {
            bool ret = false;
            IOperationAsyncResult asyncResult = null;
            this.m_PendingOperationsLock.EnterReadLock();
            try
            {
                // Only the lookup runs under the read lock. Cancelling comes after the lock is
                // released, because RemovePendingOperation needs the write lock, which cannot be
                // taken while this read lock is held.
                if (this.m_PendingOperations.ContainsKey(operationId))
                {
                    asyncResult = this.m_PendingOperations[operationId];
                }
            }
            finally
            {
                this.m_PendingOperationsLock.ExitReadLock();
            }

            //中止操作
            if (asyncResult != null)
            {
                TraceLogger.Instance.WriteVerbose("Pending Operations Cancel Start" + asyncResult.OperationId);
                // OnCanceled signals waiters and runs the callback before the entry is removed. A
                // worker that checks in between sees Canceled and returns without running the
                // operation.
                asyncResult.OnCanceled();
                ret = true;

                //从排队操作里面删除
                this.RemovePendingOperation(operationId);
                // The canceling side disposes the canceled result, which is why GetOperationResult
                // leaves canceled results alone.
                asyncResult.Dispose();
                TraceLogger.Instance.WriteVerbose("Pending Operations Cancel Succeed " + asyncResult.OperationId);
            }

            return ret;
        }

        /// <summary>
        /// 取消读取
        /// </summary>
        /// <param name="operationId">操作ID</param>
        /// <returns>操作结果</returns>
        public bool CancelReadingOperation(string operationId)
        {
            bool ret = false;
            IOperationAsyncResult asyncResult = null;
            this.m_ReadingOperationsLock.EnterReadLock();
            try
            {
                // The reading lookup follows the same pattern: the read lock is held only while
                // fetching, and the cancel notification is sent after it is released.
                if (this.m_ReadingOperations.ContainsKey(operationId))
                {
                    asyncResult = this.m_ReadingOperations[operationId];
                }
            }
            finally
            {
                this.m_ReadingOperationsLock.ExitReadLock();
            }

            //取消操作
            if (asyncResult != null)
            {
                TraceLogger.Instance.WriteVerbose("Running Reading Operations Get Cancelled" + asyncResult.OperationId);
                // This only raises CancelReading. The status is unchanged, and the entry stays in
                // the reading dictionary until the worker removes it after OnCompleted.
                asyncResult.OnCancelReading();
                ret = true;

                TraceLogger.Instance.WriteVerbose("Running Reading Operations Cancel Succeed " + asyncResult.OperationId);
            }

            return ret;
        }

        /// <summary>
        /// 从排队操作里移出操作
        /// </summary>
        /// <param name="operationId">操作ID</param>
        private void RemovePendingOperation(string operationId)
        {
            this.m_PendingOperationsLock.EnterWriteLock();
            try
            {
                if (this.m_PendingOperations.ContainsKey(operationId))
                {
                    this.m_PendingOperations.Remove(operationId);
                }
            }
            finally
            {
                this.m_PendingOperationsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 添加到操作的数据
        /// </summary>
        /// <param name="asyncResult">操作的计算结果</param>
        private void AddReadingOperation(IOperationAsyncResult asyncResult)
        {
            // String.Contains is an ordinal, case-sensitive match. Only IDs containing "Read_CP"
            // are tracked here, so CancelReadingOperation finds nothing for other operations.
            if (asyncResult.OperationId.Contains("Read_CP"))  //只有阅读才将操作放入数据读取缓冲
            {
                this.m_ReadingOperationsLock.EnterWriteLock();
                try
                {
                    TraceLogger.Instance.WriteVerbose("Reading Operations Added " + asyncResult.OperationId);
                    this.m_ReadingOperations[asyncResult.OperationId] = asyncResult;
                }
                finally
                {
                    this.m_ReadingOperationsLock.ExitWriteLock();
                }
            }

        }

        /// <summary>
        /// 从读数据操作里移出操作
        /// </summary>
        /// <param name="operationId">操作ID</param>
        private void RemoveReadingOperation(string operationId)
        {
            // This uses the same substring test as AddReadingOperation, so IDs that were never
            // added never take this lock.
            if (operationId.Contains("Read_CP"))
            {
                this.m_ReadingOperationsLock.EnterWriteLock();
                try
                {
                    if (this.m_ReadingOperations.ContainsKey(operationId))
                    {
                        TraceLogger.Instance.WriteVerbose("Reading Operations Removed " + operationId);
                        this.m_ReadingOperations.Remove(operationId);
                    }
                }
                finally
                {
                    this.m_ReadingOperationsLock.ExitWriteLock();
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Both locks are disposed. Any later call that tries to enter them throws
                // ObjectDisposedException.
                this.m_ReadingOperationsLock.Dispose();
                this.m_PendingOperationsLock.Dispose();
            }
        }
        /// <summary>
        /// 销毁
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
