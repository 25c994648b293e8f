using System;
using Teldera.Utility;

namespace Teldera.DataStore.Locking
{
	/// <summary>
    /// Represents a lock between operations related to the management of <see cref="IEventInvocator"/> events.
    /// </summary>
	public class EventsLock : IDisposable
	{
		/// <summary>
        /// Stores the transaction manager.
        /// </summary>
        private readonly LockingManager LockingManagerField;

        /// <summary>
        /// Stores the passed fields.
        /// </summary>
        private readonly object[] Fields;

        /// <summary>
        /// Stores the lock held on the synchronization object of the transaction manager.
        /// </summary>
        private readonly IDisposable ImportantStepsLockImplementation;

        /// <summary>
        /// Indicates if this instance is already disposed.
        /// </summary>
        private bool IsDisposedField;

        /// <summary>
        /// Creates an instance of the class <see cref="EventsLock"/>.
        /// </summary>
        /// <param name="lockingManager">Specifies the transaction manager.</param>
        internal EventsLock(LockingManager lockingManager) : this(lockingManager, new object[] {})
        {
        }

		/// <summary>
        /// Creates an instance of the subclass of the <see cref="EventsLock"/> class.
        /// </summary>
        /// <param name="lockingManager">Specifies the transaction manager.</param>
        /// <param name="fields">Specifies the object fields to be stored.</param>
        internal EventsLock(LockingManager lockingManager, params object[] fields)
        {
        	LockingManagerField = lockingManager;
        	Fields = fields;

            // The manager's sync root is acquired for the whole lifetime of the lock and released
            // only in Dispose, so the nested counters are guarded by that lock.
            ImportantStepsLockImplementation = LockingUtility.CreateLock(LockingManager.GetSyncRoot());

            bool nestedLockAdded = false;
            try
            {
                // The counter starts at -1, so after this increment the outermost lock sees 0 and
                // IsFirstLock is true.
                LockingManager.AddNestedLock();
                nestedLockAdded = true;

                // Only the outermost lock creates the event queue; nested locks add to the same one.
                if (lockingManager.IsFirstLock())
                {
                    LockingManager.CreateEventsData();
                }

                // Runs last so subclasses see the counter and the queue already set up.
                OnCreation();
            }
            catch
            {
                if (nestedLockAdded)
                {
                    LockingManager.RemoveNestedLock();
                }
                ImportantStepsLockImplementation.Dispose();
                IsDisposedField = true;
                throw;
            }
        }

        /// <summary>
        /// Indicates if this instance is already disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return IsDisposedField;
            }
        }

		/// <summary>
        /// Gets the transaction manager.
        /// </summary>
        protected LockingManager LockingManager
        {
            get
            {
			    return LockingManagerField;
            }
        }

		/// <summary>
        /// There is a chance to apply specific processing just after the creation of this instance.
        /// </summary>
        protected virtual void OnCreation()
        {
        }

        /// <summary>
        /// There is a chance to apply specific processing just before the disposition of this instance.
        /// </summary>
        protected virtual void OnDisposition()
        {
        }

		/// <summary>
        /// Gets the field at a specified position.
        /// </summary>
        /// <param name="index">Specified the desired position.</param>
        /// <returns>The field.</returns>
        protected object GetField(int index)
        {
            // Throws when the index is outside the fields passed to the constructor; the
            // parameterless constructor stores none.
            return Fields[index];
        }

		public void Dispose()
        {
            if (IsDisposedField)
            {
                // A second Dispose does nothing, so the counter is never decremented twice.
                return;
            }

            EventsData eventDataList = null;

            try
            {
                // Subclass commit or rollback work runs while the counter still shows this lock's
                // level, so the nesting checks inside it give the correct answer.
                OnDisposition();
                if (LockingManager.IsFirstLock())
                {
                    // The queue reference is taken before RemoveNestedLock, because removing the
                    // outermost lock sets the manager's field to null.
                    eventDataList = LockingManager.GetEventsData();
                }
            }
            finally
            {
                // The finally block releases the counter and the monitor even when OnDisposition
                // throws, so a failed rollback cannot leave the manager locked.
                LockingManager.RemoveNestedLock();
                ImportantStepsLockImplementation.Dispose();
                IsDisposedField = true;
            }

            // Events are raised only after the monitor is released, so handlers that open new
            // locks or raise events are not queued into a queue that is already finished.
            if(eventDataList != null)
                LockingManager.InvokeEvents(eventDataList);
        }
	}
}
