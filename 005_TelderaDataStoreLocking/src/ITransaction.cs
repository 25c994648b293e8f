using System;

namespace Teldera.DataStore.Locking
{
    /// <summary>
    /// Invokes a specific event.
    /// </summary>
    public interface IEventInvocator
    {
        /// <summary>
        /// Invokes a specific event.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        void Invoke(System.EventArgs eventArgs);
    }

    /// <summary>
    /// Provides a mechanism to decide or not if a phisical database transaction must be commited.
    /// </summary>
    public interface ITransaction: IDisposable
    {
        /// <summary>
        /// Indicates if this instance is already disposed.
        /// </summary>
        bool IsDisposed
        {
            // True after Dispose; Dispose can be called again safely.
            get;
        }

        /// <summary>
        /// Mark the current instance as commited.
        /// </summary>
        void Commit();
    }
}
