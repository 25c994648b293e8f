namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using log4net;

    /// <summary>
    ///     Runs queued tasks one after another on a background thread: each task added raises
    ///     <see cref="TaskStart"/> on that thread, in the order they were added.
    /// </summary>
    public class TaskScheduler<T> : IDisposable {

        private static readonly ILog log = LogManager.GetLogger(typeof(TaskScheduler<T>));

        private readonly Queue<T> tasks = new Queue<T>();
        private Thread worker;
        private bool disposed;

        public TaskScheduler() {
        }

        /// <summary>
        ///     For callers that name how many tasks run at once: this scheduler runs one at a time,
        ///     so 1 is the only count it takes.
        /// </summary>
        public TaskScheduler(int maxConcurrentTasks) {
            if (maxConcurrentTasks != 1) {
                throw new ArgumentOutOfRangeException("maxConcurrentTasks", "Tasks run one at a time.");
            }
        }

        public event EventHandler<TaskStartEventArgs<T>> TaskStart;

        public void AddTask(T task) {
            lock (tasks) {
                if (disposed) {
                    throw new ObjectDisposedException(GetType().Name);
                }
                tasks.Enqueue(task);
                if (worker == null) {
                    worker = new Thread(Run) { IsBackground = true, Name = "TaskScheduler" };
                    worker.Start();
                }
                Monitor.Pulse(tasks);
            }
        }

        private void Run() {
            while (true) {
                T task;
                lock (tasks) {
                    while (tasks.Count == 0 && !disposed) {
                        Monitor.Wait(tasks);
                    }
                    if (disposed) {
                        return;
                    }
                    task = tasks.Dequeue();
                }
                try {
                    EventHandler<TaskStartEventArgs<T>> handler = TaskStart;
                    if (handler != null) {
                        handler(this, new TaskStartEventArgs<T>(task));
                    }
                } catch (Exception e) {
                    log.Error("A scheduled task failed.", e);
                }
            }
        }

        /// <summary>
        ///     Drops the tasks not started yet; the running one ends on its own.
        /// </summary>
        public void Dispose() {
            lock (tasks) {
                disposed = true;
                tasks.Clear();
                Monitor.PulseAll(tasks);
            }
        }
    }
}
