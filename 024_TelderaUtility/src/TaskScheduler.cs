namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    ///     Queues tasks and runs them in order on background threads, at most MaxConcurrentTasks at
    ///     once; each run raises TaskStart with the task. Tasks still queued at Dispose never start.
    /// </summary>
    public class TaskScheduler<T> : IDisposable {
        private const int DEFAULT_MAX_CONCURRENT_TASKS = 3;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TaskScheduler<T>));

        private readonly object m_Lock = new object();
        private readonly Queue<T> m_Queue = new Queue<T>();
        private readonly int m_MaxConcurrentTasks;
        private int m_Running;
        private bool m_Disposed;

        public TaskScheduler() : this(DEFAULT_MAX_CONCURRENT_TASKS) {
        }

        public TaskScheduler(int maxConcurrentTasks) {
            if (maxConcurrentTasks < 1) {
                throw new ArgumentOutOfRangeException("maxConcurrentTasks");
            }
            m_MaxConcurrentTasks = maxConcurrentTasks;
        }

        public event EventHandler<TaskStartEventArgs<T>> TaskStart;

        public int MaxConcurrentTasks {
            get { return m_MaxConcurrentTasks; }
        }

        public void AddTask(T task) {
            lock (m_Lock) {
                if (m_Disposed) {
                    throw new ObjectDisposedException(GetType().Name);
                }
                m_Queue.Enqueue(task);
                if (m_Running < m_MaxConcurrentTasks) {
                    m_Running++;
                    new Thread(Run) { IsBackground = true }.Start();
                }
            }
        }

        public void Dispose() {
            lock (m_Lock) {
                m_Disposed = true;
                m_Queue.Clear();
            }
        }

        private void Run() {
            while (true) {
                T task;
                lock (m_Lock) {
                    if (m_Disposed || m_Queue.Count == 0) {
                        m_Running--;
                        return;
                    }
                    task = m_Queue.Dequeue();
                }

                try {
                    EventHandler<TaskStartEventArgs<T>> handler = TaskStart;
                    if (handler != null) {
                        handler(this, new TaskStartEventArgs<T>(task));
                    }
                }
                catch (Exception ex) {
                    Log.Error("Task failed", ex);
                }
            }
        }
    }
}
