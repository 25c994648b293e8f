namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     Data of <see cref="TaskScheduler{T}.TaskStart"/>: the task to run.
    /// </summary>
    public class TaskStartEventArgs<T> : EventArgs {

        public TaskStartEventArgs(T parameter) {
            Parameter = parameter;
        }

        public T Parameter { get; private set; }
    }
}
