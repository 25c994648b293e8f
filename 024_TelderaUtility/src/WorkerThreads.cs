namespace Teldera.Utility {

    #region Using

    using System.Collections.Generic;
    using System.Threading;

    #endregion

    /// <summary>
    ///     Job executor that performs given job with actual thread.
    /// </summary>
    public class WorkerThreads<T> {
        /// <summary>
        /// There is one WorkerThread per key. A worker is created on first use and never removed.
        /// </summary>
        private readonly IDictionary<T, WorkerThread> m_ThreadDictionary = new Dictionary<T, WorkerThread>();
        private readonly object m_ThreadsLock = new object();
        private bool m_Disposed;

        /// <summary>
        ///     Appends job to worker thread.
        /// </summary>
        /// <param name="workerReference">Worker reference.</param>
        /// <param name="job">Thread start delegate.</param>
        public void DoJobSync(T workerReference, ThreadStart job) {
            bool disposed;
            using (LockingUtility.CreateLock(this.m_ThreadsLock)) {
                // The flag is read once under the lock, so a Dispose that starts after this point
                // does not stop the job below.
                disposed = this.m_Disposed;
            }

            if (!disposed) {
                WorkerThread worker;
                using (LockingUtility.CreateLock(this.m_ThreadsLock)) {
                    if (!this.m_ThreadDictionary.ContainsKey(workerReference)) {
                        // The check and the create happen under one lock, so two callers with the
                        // same new key share a single worker.
                        this.m_ThreadDictionary[workerReference] = new WorkerThread();
                    }
                    worker = this.m_ThreadDictionary[workerReference];
                }
                // The wait for the job happens outside the lock, so jobs on different keys can run
                // at the same time.
                worker.DoJobSync(job);
            }
        }

        /// <summary>
        ///     Waits working thread to finish its job.
        /// </summary>
        public void Dispose(int maxWaitMs) {
            int waitMs = maxWaitMs;

            IList<Thread> threadsToDispose;
            using (LockingUtility.CreateLock(this.m_ThreadsLock)) {
                this.m_Disposed = true;

                // The dictionary is read here under the lock.
                threadsToDispose = new List<Thread>(this.m_ThreadDictionary.Count);
                // Signal each thread to finish their jobs (contributed via getting CPU control).
                foreach (KeyValuePair<T, WorkerThread> workerThreadPair in this.m_ThreadDictionary) {
                    WorkerThread workerThread = workerThreadPair.Value;
                    // Each worker is disposed on its own helper thread, so their timeouts overlap
                    // instead of adding up.
                    Thread thread = new Thread(() => workerThread.Dispose(waitMs));
                    thread.Start();
                    threadsToDispose.Add(thread);
                }
            }

            // Wait each thread until it has disposed its worker. A helper ends on its own once its
            // worker has finished or been aborted at the timeout, so it is not aborted itself, which
            // could happen before it aborts its worker.
            foreach (Thread thread in threadsToDispose) {
                thread.Join();
            }
        }
    }
}
