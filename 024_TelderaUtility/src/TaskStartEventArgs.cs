namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     Carries the task a TaskScheduler is starting.
    /// </summary>
    public class TaskStartEventArgs<T> : EventArgs {
        public TaskStartEventArgs(T parameter) {
            Parameter = parameter;
        }

        public T Parameter { get; private set; }
    }
}
