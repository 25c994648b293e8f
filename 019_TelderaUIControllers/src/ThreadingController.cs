/*
 * Creates worker threads that the controller tracks until they finish, then stops and joins them
 * when the controller is disposed. It also runs delegates on the UI thread through the sidebar
 * sliver control. Each CreateThread overload wraps the caller's start method in
 * CreateThreadInternal, which records a Thread-to-ExtendedThread entry in _threads and returns an
 * unstarted thread. A lock on each ExtendedThread ensures that the start method never begins after
 * Dispose has marked the thread stopped. The same lock ensures the stop method is called only for
 * a body that has begun and not yet ended.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Teldera.UI.Framework;
using Teldera.Utility;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Controllers.PageModule;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
	#region Class ThreadingController

	public class ThreadingController : BaseController
	{
		#region Data Types

        /// <summary>
        /// Per-thread state shared by the worker and Dispose, read and written only under a lock on
        /// the instance itself. WasAborted becomes true once the body starts. IsRunning turns false
        /// when the body ends or when Dispose claims the thread.
        /// </summary>
        private class ExtendedThread
        {
            private bool _wasAborted = false;
            public bool WasAborted
            {
                get { return _wasAborted; }
                set { _wasAborted = value; }
            }

            private bool _isRunning = false;
            public bool IsRunning
            {
                get { return _isRunning; }
                set { _isRunning = value; }
            }

            private ThreadStart _stopMethod;
            public ThreadStart StopMethod
            {
                get { return _stopMethod; }
                set { _stopMethod = value; }
            }
        }

		#endregion

		#region Constructors

		public ThreadingController(): base("ThreadingController")
		{
		}

		#endregion

		#region Members

        public new const string NAME = "ThreadingController";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(ThreadingController));

        /// <summary>
        /// Locked on every access, because workers remove their own entries while Dispose and
        /// CreateThreadInternal read or add entries.
        /// </summary>
        private readonly IDictionary<Thread, ExtendedThread> _threads = new Dictionary<Thread, ExtendedThread>();

        /// <summary>
        /// The stop method runs during Dispose only if the body has started and not finished.
        /// Dispose then joins the thread, so the stop method has to make startMethod return.
        /// </summary>
        public Thread CreateThread(ThreadStart startMethod, ThreadStart stopMethod)
        {
            ArgumentValidator.ValidateNotNull(startMethod, "startMethod");
            ArgumentValidator.ValidateNotNull(stopMethod, "stopMethod");

            // Create the thread
            ExtendedThread extendedThread;
            Thread thread = CreateThreadInternal(startMethod, out extendedThread);

            // Set the stop method
            extendedThread.StopMethod = stopMethod;

            return thread;
        }

        public Thread CreateThread(ThreadStart startMethod)
        {
            return CreateThread(startMethod, false);
        }

        /// <summary>
        /// A shared no-op stop method, created on first use and reused for every thread that is not
        /// aborted on dispose.
        /// </summary>
        private static ThreadStart _emptyMethod;
        private static void EmptyMethod() {}

        /// <summary>
        /// With abortOnDispose true, Dispose calls Thread.Abort on a thread whose body is still
        /// running, and any exception from Abort is swallowed. With false, Dispose does nothing to
        /// the thread except wait for it to finish.
        /// </summary>
        public Thread CreateThread(ThreadStart startMethod, bool abortOnDispose)
        {
            ExtendedThread extendedThread;
            Thread thread;
            ThreadStart abortMethod = null;

            // Validate input
            ArgumentValidator.ValidateNotNull(startMethod, "startMethod");

            // Create the thread
            thread = CreateThreadInternal(startMethod, out extendedThread);

            // Create the abort method
            if (abortOnDispose)
                extendedThread.StopMethod = abortMethod ?? (abortMethod =
                    delegate { try { thread.Abort(); } catch { } });
            else
                extendedThread.StopMethod = _emptyMethod ?? (_emptyMethod = EmptyMethod);

            return thread;
        }

		#endregion

        #region Helpers

        private Thread CreateThreadInternal(ThreadStart threadStart, out ExtendedThread extendedThread)
        {
            // IsRunning starts true so the worker may enter its body; if Dispose sets it false
            // before the thread runs, the body is skipped.
            ExtendedThread createdThread = new ExtendedThread() { WasAborted = false, IsRunning = true };
            extendedThread = createdThread;

            ThreadStart internalThreadStart = delegate
                                              { 
                                                  bool isRunning;
                                                  // Checking IsRunning and marking WasAborted in one
                                                  // locked step means Dispose sees either a body that
                                                  // never started or one that has.
                                                  lock (createdThread)
                                                  {
                                                      isRunning = createdThread.IsRunning;
                                                      if (isRunning)
                                                          createdThread.WasAborted = true;
                                                  }

                                                  if (isRunning)
                                                  { 
                                                      try
                                                      {
                                                          threadStart();
                                                      }
                                                      catch (Exception e)
                                                      {
                                                          // ThreadAbortException is not logged, since
                                                          // abort-on-dispose threads are stopped by
                                                          // Thread.Abort; any other exception is logged and
                                                          // swallowed.
                                                          if (!(e is ThreadAbortException))
                                                          {
                                                              _logger.Error("An unhandled exception occurred in a thread.", e);
                                                          }
                                                      }

                                                      lock (createdThread)
                                                          createdThread.IsRunning = false;

                                                      // Removing by Thread.CurrentThread finds the entry
                                                      // because this delegate runs on the same Thread
                                                      // object used as the key.
                                                      lock (_threads)
                                                          _threads.Remove(Thread.CurrentThread);
                                                  }
                                              };

            Thread thread = new Thread(internalThreadStart);

            // Registered before the thread is returned, so Dispose sees the thread even if the
            // caller never starts it.
            lock (_threads)
                _threads[thread] = createdThread;

            return thread;
        }

        #endregion

		#region Inherited Members

        public override void Dispose()
        {
            if (!Disposed)
            {
                IList<ExtendedThread> extendedThreads;
                IList<Thread> threads;
                lock (_threads)
                {
                    // Copied under the lock so workers can remove their entries while the stop
                    // methods run and the threads are joined.
                    extendedThreads = new List<ExtendedThread>(_threads.Values);
                    threads = new List<Thread>(_threads.Keys);
                }

                foreach (ExtendedThread extendedThread in extendedThreads)
                {
                    ThreadStart stopMethod = null;

                    lock (extendedThread)
                    {
                        if (extendedThread.IsRunning)
                        {
                            extendedThread.IsRunning = false;

                            // Set the variable, and invoke the code afterwards to prevent
                            // invoking user code while a lock is in place
                            if (extendedThread.WasAborted)
                                stopMethod = extendedThread.StopMethod;
                        }
                    }

                    if (stopMethod != null)
                        stopMethod();
                }

                // Join all threads
                foreach (Thread thread in threads)
                {
                    // Join blocks until each listed thread ends, so a stop method that fails to
                    // end its thread keeps Dispose waiting.
                    thread.Join();
                }
            }

            base.Dispose();
        }

        /// <summary>
        /// Runs synchronously: it marshals through Control.Invoke when called off the UI thread and
        /// otherwise calls DynamicInvoke directly. Either way it returns the delegate's result.
        /// </summary>
        public object InvokeInUiThread(Delegate method)
        {
            if (View.SidebarSliver.InvokeRequired)
                return View.SidebarSliver.Invoke(method);
            else
                return method.DynamicInvoke();
        }

        public object InvokeInUiThread(Delegate method, params object[] args)
        {
            if (View.SidebarSliver.InvokeRequired)
                return View.SidebarSliver.Invoke(method, args);
            else
                return method.DynamicInvoke(args);
        }

        /// <summary>
        /// Always posts to the UI thread's message queue, even when called from the UI thread;
        /// EndInvokeInUiThread returns the result or rethrows the delegate's exception.
        /// </summary>
        public IAsyncResult BeginInvokeInUiThread(Delegate method)
        {
            return View.SidebarSliver.BeginInvoke(method);
        }

        public IAsyncResult BeginInvokeInUiThread(Delegate method, params object[] args)
        {
            return View.SidebarSliver.BeginInvoke(method, args);
        }

        public object EndInvokeInUiThread(IAsyncResult asyncResult)
        {
            return View.SidebarSliver.EndInvoke(asyncResult);
        }

		#endregion
	}

	#endregion
}
