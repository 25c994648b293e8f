namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     Raised on a TaskScheduler worker thread when a queued task starts.
    /// </summary>
    public class TaskStartEventArgs<T> : EventArgs {
        public TaskStartEventArgs(T parameter) {
            Parameter = parameter;
        }

        public T Parameter { get; private set; }
    }
}
