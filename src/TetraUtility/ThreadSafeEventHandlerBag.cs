using System;
using System.Collections.Generic;
using Pritatro.Common.LogUtility;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace Pritatro.Common.Communication.TetraUtility
{
    /// <summary>
    /// The thread safe event handler bag.
    /// </summary>
    public class ThreadSafeEventHandlerBag
    {
        private bool isWeakEvent = false;
        private const string MyLoggerName = "SafeEventHandler_Logger";
        /// <summary>
        /// Maps an event name to its subscribers in registration order. All access goes through
        /// padLock.
        /// </summary>
        private Dictionary<string, List<DelegateThrdCtxPair>> map = new Dictionary<string, List<DelegateThrdCtxPair>>();
        private object padLock = new object();
        /// <summary>
        /// When true, each handler is posted to the SynchronizationContext captured at Add time.
        /// When false, handlers run synchronously on the thread that calls Invoke.
        /// </summary>
        private bool dispatchAsyncMsg = true;

        /// <summary>
        /// Initializes static members of the <see cref="ThreadSafeEventHandlerBag"/> class.
        /// </summary>
        static ThreadSafeEventHandlerBag()
        {
            // int.MinValue means "not set". The non-main-thread diagnostic in Add is skipped until
            // this is assigned.
            MainManagedThreadId = int.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadSafeEventHandlerBag"/> class.
        /// </summary>
        public ThreadSafeEventHandlerBag()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadSafeEventHandlerBag"/> class.
        /// </summary>
        /// <param name="isWeakEvent">Is weak event handler.</param>
        /// <param name="dispatchAsyncMsg">Dispatch async msg.</param>
        public ThreadSafeEventHandlerBag(bool isWeakEvent, bool dispatchAsyncMsg)
        {
            this.isWeakEvent = isWeakEvent;
            this.dispatchAsyncMsg = dispatchAsyncMsg;
        }

        /// <summary>
        /// Gets or sets the main thread managed id.
        /// </summary>
        public static int MainManagedThreadId { get; set; }

        /// <summary>
        /// The add method adds a delegate.
        /// </summary>
        /// <param name="eventName">Event Name.</param>
        /// <param name="del">Delegate.</param>
        public void Add(string eventName, Delegate del)
        {
            if (string.IsNullOrEmpty(eventName) || del == null)
            {
                return;
            }

            lock (padLock)
            {
                // Only logs. Registration still goes ahead when the subscriber is on a non-main
                // thread that has its own context.
                if (this.dispatchAsyncMsg
                    && MainManagedThreadId != int.MinValue
                    && SynchronizationContext.Current != null
                    && Thread.CurrentThread.ManagedThreadId != MainManagedThreadId)
                {
                    // only causes the current control to be created on main thread
                    LogManager.GetLogger(MyLoggerName).Debug("==== None main thread has gui control ====");
                }

                if (!this.map.ContainsKey(eventName))
                {
                    this.map[eventName] = new List<DelegateThrdCtxPair>();
                }

                // A delegate that is already registered for the event is not added twice.
                if (this.SearchDelegate(this.map[eventName], del) != null)
                {
                    return;
                }

                // create new delegate pair
                DelegateThrdCtxPair newPair = new DelegateThrdCtxPair();

                // using weak event model
                if (this.isWeakEvent)
                {
                    newPair.WeakDelegate = new WeakDelegate(del);
                }
                else // using regular .net event model
                {
                    newPair.Delegate = del;
                }

                if (this.dispatchAsyncMsg)
                {
                    // async method, we need to consider gui object in the target
                    newPair.Context = SynchronizationContext.Current != null ? SynchronizationContext.Current : new SynchronizationContext();
                }

                this.map[eventName].Add(newPair);
            }
        }

        /// <summary>
        /// The Remove method removes a delegate.
        /// </summary>
        /// <param name="eventName">Event Name.</param>
        /// <param name="del">Delegate.</param>
        public void Remove(string eventName, Delegate del)
        {
            if (string.IsNullOrEmpty(eventName) || del == null)
            {
                return;
            }

            lock (padLock)
            {
                if (!this.map.ContainsKey(eventName))
                {
                    return;
                }

                DelegateThrdCtxPair targetPair = this.SearchDelegate(this.map[eventName], del);
                if (targetPair != null)
                {
                    this.map[eventName].Remove(targetPair);
                }
            }
        }

        /// <summary>
        /// The Invoke method calls delegates.
        /// </summary>
        /// <param name="eventName">event name.</param>
        /// <param name="args">args.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "")]
        public void Invoke(string eventName, params object[] args)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            // The list is copied under the lock and the handlers run outside it. Handlers can then
            // call Add or Remove without deadlock, and they see the list as it was at the copy.
            DelegateThrdCtxPair[] param = new DelegateThrdCtxPair[0];
            lock (this.padLock)
            {
                if (!this.map.ContainsKey(eventName))
                {
                    return;
                }

                param = this.map[eventName].ToArray();
            }

            // jobs to be removed
            List<DelegateThrdCtxPair> removeJobList = new List<DelegateThrdCtxPair>();

            foreach (DelegateThrdCtxPair item in param)
            {
                // get target object
                object targetObject = item.WeakDelegate == null ? null : item.WeakDelegate.Target;
                // In weak mode, handlers whose target has been collected are skipped and queued
                // for removal after dispatch.
                if (this.isWeakEvent && !item.WeakDelegate.IsValid)
                {
                    removeJobList.Add(item);
                    continue;
                }

                // create delegate for this event
                Delegate del = item.Delegate;

                // using weak delegate model
                if (this.isWeakEvent)
                {
                    // targetObject was read once above, so the strong reference keeps it alive
                    // until this delegate is built. Static methods get a null target.
                    del = Delegate.CreateDelegate(item.WeakDelegate.DelegateType, targetObject, item.WeakDelegate.Method);
                }

                // append delegate in param list
                object[] tmpParam = new object[args.Length + 1];
                // The delegate travels as element 0 of the posted state. Callback splits it back
                // off from the arguments.
                tmpParam[0] = del;
                Array.Copy(args, 0, tmpParam, 1, args.Length);

                // dispatch msg
                if (this.dispatchAsyncMsg)
                {
                    item.Context.Post(this.Callback, tmpParam);
                }
                else // not a thread-safe eventhandler bag, using general method
                {
                    // Exceptions from a synchronous handler propagate to the caller and stop the
                    // remaining handlers from running.
                    del.DynamicInvoke(args);
                }
            }

            // remove
            lock (this.padLock)
            {
                foreach (DelegateThrdCtxPair item in removeJobList)
                {
                    // Removed after dispatch, under the lock again. An entry that a concurrent
                    // Remove has already taken out is ignored.
                    List<DelegateThrdCtxPair> list;
                    if (this.map.TryGetValue(eventName, out list))
                    {
                        list.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// The Clear method removes all event handlers.
        /// </summary>
        public void Clear()
        {
            lock (this.padLock)
            {
                this.map.Clear();
            }
        }

        private DelegateThrdCtxPair SearchDelegate(List<DelegateThrdCtxPair> pairList, Delegate del)
        {
            foreach (DelegateThrdCtxPair pair in pairList)
            {
                // find whether the delegate existed (weakevent)
                if (this.isWeakEvent)
                {
                    if (pair.WeakDelegate == null)
                    {
                        LogManager.GetLogger(MyLoggerName).Error("this.isWeakEvent is true but WeakDelegate == null");
                        continue;
                    }

                    // WeakDelegate.Equals compares target identity, method and delegate type.
                    // Wrapping del lets a registration match a new delegate instance for the same
                    // handler.
                    if (!pair.WeakDelegate.Equals(new WeakDelegate(del)))
                    {
                        continue;
                    }

                    return pair;
                }
                else  // regular event
                {
                    if (pair.Delegate == null)
                    {
                        LogManager.GetLogger(MyLoggerName).Error("this.isWeakEvent is false but nextPair.Delegate == null");
                        continue;
                    }
                    else if (pair.Delegate.Equals(del))
                    {
                        return pair;
                    }
                }
            }

            return null;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "")]
        private void Callback(object state)
        {
            // Forces the invariant culture on the receiving thread before the handler runs. This
            // lasts beyond the call on that thread.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            object[] param = state as object[];
            if (param == null || param.Length == 0)
            {
                return;
            }

            Delegate del = param[0] as Delegate;
            if (del == null)
            {
                return;
            }

            object[] callParam = null;
            // No extra arguments means callParam stays null, which DynamicInvoke accepts for
            // parameterless handlers.
            if (param.Length - 1 >= 1)
            {
                callParam = new object[param.Length - 1];
                Array.Copy(param, 1, callParam, 0, param.Length - 1);
            }

            del.DynamicInvoke(callParam);
        }
    }
}
