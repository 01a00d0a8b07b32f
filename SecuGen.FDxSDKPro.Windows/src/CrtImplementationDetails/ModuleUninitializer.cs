/*
 * Keeps one process-wide stack of EventHandler delegates and runs them when the current AppDomain
 * unloads or the process exits. The static constructor creates the lock before the single
 * instance. That instance's constructor subscribes one method to both events, so the lock already
 * exists when either event can fire. AddHandler pushes under the lock and SingletonDomainUnload
 * enumerates under the same lock, so another thread that registers during firing waits. Because
 * the base is a Stack, the last handler added runs first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
using Microsoft.VisualC;

namespace CrtImplementationDetails
{
    internal sealed class ModuleUninitializer : Stack
    {
        #region Private Member Declaration

        private static Object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        #endregion

        #region Private Methods Declaration

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The lockTaken overload lets the finally release the monitor only if it was
                // actually entered.
                Monitor.Enter(@lock, ref lockTaken);
                // Preparing the delegate when it is registered lets it run later in the
                // constrained unload path without being prepared then.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(@lock);
            }
        }

        #region Constructors Declaration
        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new Object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {

            EventHandler fire = new EventHandler(SingletonDomainUnload);

            AppDomain.CurrentDomain.DomainUnload += fire;
            AppDomain.CurrentDomain.ProcessExit += fire;
        }

        #endregion

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                IEnumerator enumerator = GetEnumerator();

                try
                {
                    // Each handler receives the unload event's own source and arguments.
                    while (enumerator.MoveNext())
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);

                    return;

                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;

                    if (disposable != null)
                        disposable.Dispose();
                }

            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(@lock);
            }
        }

        #endregion
    }
}
