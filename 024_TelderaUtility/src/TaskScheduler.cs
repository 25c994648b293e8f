namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    ///     Queue of tasks run in order on background threads, at most a given number at once.
    ///     Each task runs by raising TaskStart with it; an exception from a handler ends only that task.
    /// </summary>
    public class TaskScheduler<T> : IDisposable {
        private readonly object m_Lock = new object();
        private readonly Queue<T> m_Tasks = new Queue<T>();
        private readonly int m_MaxRunning;
        private int m_Running;
        private bool m_Disposed;

        public event EventHandler<TaskStartEventArgs<T>> TaskStart;

        public TaskScheduler() : this(2) { }

        public TaskScheduler(int maxRunning) {
            if (maxRunning < 1) throw new ArgumentOutOfRangeException("maxRunning");
            m_MaxRunning = maxRunning;
        }

        public void AddTask(T task) {
            lock (m_Lock) {
                if (m_Disposed) throw new ObjectDisposedException(GetType().Name);
                m_Tasks.Enqueue(task);
                if (m_Running >= m_MaxRunning) return;
                m_Running++;
            }
            new Thread(Run) { IsBackground = true, Name = "TaskScheduler" }.Start();
        }

        private void Run() {
            while (true) {
                T task;
                lock (m_Lock) {
                    if (m_Disposed || m_Tasks.Count == 0) {
                        m_Running--;
                        return;
                    }
                    task = m_Tasks.Dequeue();
                }
                try {
                    var handler = TaskStart;
                    if (handler != null) handler(this, new TaskStartEventArgs<T>(task));
                } catch (Exception) {
                }
            }
        }

        /// <summary>Drops the tasks not yet started; running tasks finish.</summary>
        public void Dispose() {
            lock (m_Lock) {
                m_Disposed = true;
                m_Tasks.Clear();
            }
        }
    }
}
