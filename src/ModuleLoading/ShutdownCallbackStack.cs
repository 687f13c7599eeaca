/*
 * Keeps a single shared stack of EventHandler callbacks and runs them when the current AppDomain
 * unloads or the process exits. The static constructor creates the lock object and then Instance,
 * whose constructor subscribes OnShutdown to both events. Register pushes handlers and OnShutdown
 * walks the stack under the same lock, so a handler cannot be added halfway through a shutdown
 * run. Because a Stack enumerates in pop order, handlers run newest first.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;

namespace ModuleLoading
{
    class ShutdownCallbackStack : Stack
    {
        static object lockObject;
        
        internal static ShutdownCallbackStack Instance;

        [SecuritySafeCritical]
        internal void Register (EventHandler handler)
        {
            bool lockTaken = false;
            // Marks the following try as a constrained execution region, so the finally that
            // releases the lock is prepared ahead and still runs under resource pressure.
            RuntimeHelpers.PrepareConstrainedRegions ();
            try
            {
                // This overload sets lockTaken only once the lock is actually held, so the finally
                // calls Exit only for a lock this call owns.
                Monitor.Enter (lockObject, ref lockTaken);
                // Prepares the handler ahead of time, so it can run inside the constrained region
                // OnShutdown sets up during shutdown.
                RuntimeHelpers.PrepareDelegate (handler);
                base.Push (handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit (lockObject);
                }
            }
        }

        [SecurityCritical]
        static ShutdownCallbackStack ()
        {
            // lockObject is assigned before Instance, so the lock exists before any code can reach
            // Register or OnShutdown through Instance.
            lockObject = new object ();
            Instance = new ShutdownCallbackStack ();
        }

        [SecuritySafeCritical]
        private ShutdownCallbackStack ()
            : base ()
        {
            EventHandler handler = new EventHandler (OnShutdown);
            // The same delegate is attached to both events, so either one runs every registered
            // handler.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical, PrePrepareMethod]
        private void OnShutdown (object sender, EventArgs args)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions ();
            try
            {
                Monitor.Enter (lockObject, ref lockTaken);
                IEnumerator e = base.GetEnumerator ();
                try
                {
                    // If a handler throws, the rest are skipped; the exception leaves only after
                    // the finally blocks have disposed the enumerator and released the lock.
                    while (e.MoveNext ())
                    {
                        ((EventHandler)e.Current).Invoke (sender, args);
                    }
                }
                finally
                {
                    // The enumerator is disposed only when it implements IDisposable, and this
                    // also happens when a handler throws.
                    IDisposable dispobj = e as IDisposable;
                    if (dispobj != null)
                    {
                        dispobj.Dispose ();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit (lockObject);
                }
            }
        }
    }
}
