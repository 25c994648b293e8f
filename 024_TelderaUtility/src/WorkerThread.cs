namespace Teldera.Utility {

    #region Using

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;

    #endregion

    /// <summary>
    ///     Thread that performs its job once a time.
    /// </summary>
    public class WorkerThread {
        /// <summary>
        /// This lock guards the disposed flag and the enqueue step. The worker thread dequeues
        /// without taking it.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Serializes callers so that only one job is submitted and awaited at a time.
        /// </summary>
        private readonly object m_JobLock = new object();
        private readonly Thread m_Thread;
        private readonly Queue<ThreadStart> m_WorkQueue = new Queue<ThreadStart>();
        /// <summary>
        /// The work semaphore gets one release per queued job plus one at dispose. A release with
        /// an empty queue makes the thread exit.
        /// </summary>
        private readonly Semaphore m_WorkSemaphore = new Semaphore(0, int.MaxValue);

        /// <summary>
        ///     Is the worker thread disposed.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        ///     Last execution result.
        /// </summary>
        private WorkEndEventArgs m_LastExecutionResult;

        /// <summary>
        ///     Semaphore to wait working thread.
        /// </summary>
        private readonly Semaphore m_RunSemaphore = new Semaphore(0, int.MaxValue);

        /// <summary>
        ///     Initializes a new instance of the WorkerThread class.
        /// </summary>
        public WorkerThread() {
            // Each instance runs one dedicated thread, which lives until Dispose or an empty
            // wakeup.
            this.m_Thread = new Thread(this.ThreadCallback);
            this.m_Thread.Start();
        }

        /// <summary>
        ///     Appends job to worker thread.
        /// </summary>
        /// <param name="job">Thread start delegate.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void DoJobSync(ThreadStart job) {
            ArgumentValidator.ValidateNotNull(job, @"job");

            lock (this.m_JobLock) {
                // After disposal a job is dropped silently and never runs.
                using (LockingUtility.CreateLock(this.m_Lock)) {
                    if (this.m_Disposed) {
                        return;
                    }

                    lock (this.m_WorkQueue) {
                        this.m_WorkQueue.Enqueue(job);
                    }
                }

                this.m_WorkSemaphore.Release();
                // The caller blocks until its job finishes. The single shared result slot relies on
                // jobs finishing one at a time, in queue order.
                this.m_RunSemaphore.WaitOne();
                // When the worker thread was aborted at dispose, the result is failed with a null
                // exception, so the throw below raises NullReferenceException.
                if (!this.m_LastExecutionResult.Success) {
                    throw this.m_LastExecutionResult.Exception;
                }
            }
        }

        /// <summary>
        ///     Thread callback.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ThreadCallback() {
            while (true) {
                this.m_WorkSemaphore.WaitOne();

                ThreadStart job;
                lock (this.m_WorkQueue) {
                    if (this.m_WorkQueue.Count == 0) {
                        return;
                    }

                    job = this.m_WorkQueue.Dequeue();
                }

                // The result is cleared before each job, so no result can outlive the job it came
                // from.
                this.m_LastExecutionResult = null;

                try {
                    job.Invoke();
                    this.m_LastExecutionResult = new WorkEndEventArgs(true, null);
                }
                catch (Exception ex) {
                    this.m_LastExecutionResult = new WorkEndEventArgs(false, ex);
                }
                finally {
                    // The release happens in finally, so the waiting caller wakes even when the
                    // job throws.
                    this.m_RunSemaphore.Release(1);
                }
            }
        }

        /// <summary>
        ///     Waits working thread to finish its job.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Dispose(int maxWaitMs) {
            // Zero is allowed and means no wait before aborting.
            ArgumentValidator.ValidateRangeInclusive(maxWaitMs, 0, int.MaxValue, @"maxWaitMs");

            using (LockingUtility.CreateLock(this.m_Lock)) {
                this.m_Disposed = true;

                // This extra release wakes the thread. If jobs are still queued they run first,
                // and the thread exits only once the queue is empty.
                this.m_WorkSemaphore.Release(1);

                // Join runs while the lock is held, so callers enqueuing during this wait block
                // until it ends.
                if (!this.m_Thread.Join(maxWaitMs)) {
                    this.m_Thread.Abort();
                    // A failed result is posted so that a caller blocked on its job wakes after
                    // the abort.
                    this.m_LastExecutionResult = new WorkEndEventArgs(false, null);
                    this.m_RunSemaphore.Release(1);
                }
            }
        }

        /// <summary>
        ///     Encapuslates working thread job's those results are thread execution progress.
        /// </summary>
        private sealed class WorkEndEventArgs : EventArgs {
            private readonly Exception m_Exception;
            private readonly bool m_Success;

            public WorkEndEventArgs(bool success, Exception e) {
                this.m_Success = success;
                this.m_Exception = e;
            }

            public bool Success {
                get {
                    return this.m_Success;
                }
            }

            public Exception Exception {
                get {
                    return this.m_Exception;
                }
            }
        }
    }
}
