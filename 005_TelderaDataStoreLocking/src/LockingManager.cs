using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Teldera.Utility;
using log4net;

namespace Teldera.DataStore.Locking
{
    /// <summary>
    /// It controls the events raised by business components. The events raised while a lock is held are stored and they are invoked when the outermost lock is disposed.
	/// This transaction manager have an method to invoke the event about to be raised.
	///
	/// It manages the creation of and the access to the current transaction to be used by the <see cref="System.Data.IDbCommand"/> interface.
    /// </summary>
    public class LockingManager : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (LockingManager));

        /// <summary>
        /// Occurs when the transaction is rollbacked.
        /// </summary>
        private EventHandler<TransactionRollbackedEventArgs> RollbackedTransactionEventHandler;

        /// <summary>
        /// Event raised when a database transaction is rollbacked.
        /// </summary>
        public event EventHandler<TransactionRollbackedEventArgs> TransactionRollbacked
        {
            add
            {
                EventHandler<TransactionRollbackedEventArgs> oldEventHandler;
                EventHandler<TransactionRollbackedEventArgs> assumedEventHandler;
                do
                {
                    // Lock-free add: the change is retried until no other thread has replaced the
                    // delegate between the read and the swap.
                    oldEventHandler = RollbackedTransactionEventHandler;
                    EventHandler<TransactionRollbackedEventArgs> newEventHandler = (EventHandler<TransactionRollbackedEventArgs>)System.Delegate.Combine(oldEventHandler, value);
                    assumedEventHandler = Interlocked.CompareExchange(ref RollbackedTransactionEventHandler, newEventHandler, oldEventHandler);
                } while (assumedEventHandler != oldEventHandler);
            }

            remove
            {
                EventHandler<TransactionRollbackedEventArgs> oldEventHandler;
                EventHandler<TransactionRollbackedEventArgs> assumedEventHandler;
                do
                {
                    oldEventHandler = RollbackedTransactionEventHandler;
                    // Removal uses the same compare-and-swap loop; removing a handler that was
                    // never added leaves the delegate unchanged.
                    EventHandler<TransactionRollbackedEventArgs> newEventHandler = (EventHandler<TransactionRollbackedEventArgs>)System.Delegate.Remove(oldEventHandler, value);
                    assumedEventHandler = Interlocked.CompareExchange(ref RollbackedTransactionEventHandler, newEventHandler, oldEventHandler);
                } while (assumedEventHandler != oldEventHandler);
            }
        }

        /// <summary>
        /// Indicates if the ancestor transaction was rollbacked and a rollback must be done by the <see cref="Transaction"/> instances.
        /// </summary>
        private bool RollbackedTransactionMustBeCommited;

        /// <summary>
        /// It is only used to sinchronize the access to the <see cref="LockingManager"/> and the nested fields.
        /// </summary>
        private readonly object NestedAcquisitionLock = new object();

        /// <summary>
        /// Indicates the number of nested lock.
        /// </summary>
        private int NestedLocks = -1;

        /// <summary>
        /// Stores the event invocator and the event arguments.
        /// </summary>
        private EventsData EventDataList;

        /// <summary>
        /// Indicates the current transaction.
        /// </summary>
        private IDbTransaction CurrentTransaction;

		/// <summary>
        /// Indicates the number of nested transactions.
        /// </summary>
        private int NestedTransactions = -1;

        /// <summary>
        /// Indicates if the ancestor transaction was rollbacked and a rollback must be done by the <see cref="Transaction"/> instances.
        /// </summary>
        /// <returns>If the ancestor transaction was rollbacked.</returns>
        internal bool IsRollbackRequired()
        {
            return RollbackedTransactionMustBeCommited;
        }

		/// <summary>
        /// Gets the database transaction.
        /// </summary>
        /// <returns>The database transaction.</returns>
        internal IDbTransaction GetDbTransaction()
        {
            return CurrentTransaction;
        }

        /// <summary>
        /// Gets the field that stores the event invocator and the event arguments.
        /// </summary>
        /// <returns>The list that contains event invocator and the event arguments.</returns>
        internal EventsData GetEventsData()
        {
            return EventDataList;
        }

        /// <summary>
        /// Gets the object used to lock the access to the <see cref="LockingManager"/> and the nested fields.
        /// </summary>
        /// <returns>The retrieved object.</returns>
        internal object GetSyncRoot()
        {
            return NestedAcquisitionLock;
        }

        /// <summary>
        /// Indicates if the database transaction exists.
        /// </summary>
        /// <returns>If the transaction exists.</returns>
        internal bool HasDbTransaction()
        {
            return CurrentTransaction != null;
        }

        /// <summary>
        /// Sets the value to indicate that the ancestor transaction was rollbacked and a rollback must be done by the <see cref="Transaction"/> instances.
        /// </summary>
        internal void TransactionMustBeRollbacked()
        {
            RollbackedTransactionMustBeCommited = true;
        }

		/// <summary>
        /// Increment by one the nested lock counter.
        /// </summary>
        internal void AddNestedLock()
        {
            NestedLocks = NestedLocks + 1;
        }

        /// <summary>
        /// Decrement by one the nested lock counter.
        /// </summary>
        internal void RemoveNestedLock()
        {
            if (NestedLocks == -1)
            {
                // Unbalanced release: more disposals than creations.
                throw new InvalidOperationException("No lock called.");
            }

            NestedLocks = NestedLocks - 1;
            if (NestedLocks == -1)
            {
                // Once the outermost lock is gone, later events are raised immediately instead of
                // being queued.
                EventDataList = null;
            }
        }

        /// <summary>
        /// It controls if the <see cref="LockingManager"/> that controls events and transactions was already called.
        /// </summary>
        /// <returns>True if it was already called.</returns>
        internal bool IsLock()
        {
            return NestedLocks >= 0;
        }

		/// <summary>
        /// It controls if it is the first call of the <see cref="LockingManager"/> that controls events and transactions.
        /// </summary>
        /// <returns>True if it is the first call.</returns>
        internal bool IsFirstLock()
        {
			return NestedLocks == 0;
        }

        /// <summary>
        /// Increment by one the nested transaction counter.
        /// </summary>
        internal void AddNestedTransaction()
        {
            NestedTransactions = NestedTransactions + 1;
        }

        /// <summary>
        /// Decrement by one the nested transaction counter.
        /// </summary>
        internal void RemoveNestedTransaction()
        {
            if (NestedTransactions == -1)
            {
                throw new InvalidOperationException("No lock called.");
            }

            NestedTransactions = NestedTransactions - 1;
            if (NestedTransactions == -1)
            {
                // Clearing the transaction and the rollback flag at depth -1 lets the next
                // outermost unit start with a fresh state.
                CurrentTransaction = null;
                RollbackedTransactionMustBeCommited = false;
            }
        }

        /// <summary>
        /// It controls if the <see cref="LockingManager"/> that controls events and transactions was already called.
        /// </summary>
        /// <returns>True if it was already called.</returns>
        internal bool IsTransaction()
        {
            return NestedTransactions >= 0;
        }

		/// <summary>
        /// It controls if it is the first call of the <see cref="LockingManager"/> that controls events and transactions.
        /// </summary>
        /// <returns>True if it is the first call.</returns>
        internal bool IsFirstTransaction()
        {
			return NestedTransactions == 0;
        }

		/// <summary>
        /// Creates the database transaction.
        /// </summary>
        /// <param name="connection">The connection object to retrieve the database transaction.</param>
        internal void CreateDbTransaction(IDbConnection connection)
        {
            if (CurrentTransaction == null)
            {
                // The connection must be open for BeginTransaction; the transaction stays bound to
                // this connection until the outermost unit ends.
                CurrentTransaction = connection.BeginTransaction();
            }
        }

		/// <summary>
        /// Stores the event invocator and the event arguments. The call to <see cref="IEventInvocator.Invoke"/> it is postponed until the call to <see cref="EventsLock.Dispose"/> method.
        /// </summary>
        /// <param name="sender">The object that raises the event.</param>
        /// <param name="eventArgs">The event arguments.</param>
        /// <exception cref="ArgumentNullException"><b>sender</b> or <b>eventArgs</b> has null reference.</exception>
        public void InvokeEvent(IEventInvocator sender, System.EventArgs eventArgs)
        {
            ArgumentValidator.ValidateNotNull(sender, "sender");
            ArgumentValidator.ValidateNotNull(eventArgs, "eventArgs");

            // When no lock is active, or another thread holds the sync root, the event is raised
            // immediately instead of being queued.
            if (IsLockImplemented())
            {
                EventDataList.AddEvent(sender, eventArgs);
            }
            else
            {
                RaiseEvent(sender, eventArgs);
            }
        }

		/// <summary>
		/// Invoke all of the stored events.
		/// </summary>
		/// <param name="eventDataList">Retrieved from the related call to the method <see cref="GetEventsData"/>.</param>
		internal static void InvokeEvents(EventsData eventDataList)
		{
			try
			{
				// Events are removed one at a time before being raised, so a handler that throws
				// does not cause already delivered events to be raised again.
				while(!eventDataList.IsEmpty())
				{
					KeyValuePair<IEventInvocator, System.EventArgs> keyValuePair = eventDataList.RemoveFirstEvent();
                	RaiseEvent(keyValuePair.Key, keyValuePair.Value);
				}
			}
			finally
            {
           	    // On an exception the rest of the queue is discarded, not delivered.
           	    if(!eventDataList.IsEmpty())
           	    {
            	    eventDataList.Clear();
           	    }
            }
		}

		private static void RaiseEvent(IEventInvocator source, System.EventArgs eventArgs)
        {
			source.Invoke(eventArgs);
        }

		/// <summary>
        /// It controls if the <see cref="LockingManager"/> that controls events and transactions was already called.
        /// </summary>
        /// <returns>True if it was already called.</returns>
        private bool IsLockImplemented()
        {
			// TryEnter does not wait: a thread other than the lock owner gets false at once. The
			// owner thread enters again, because the monitor is reentrant, and sees its own
			// counter.
			if(Monitor.TryEnter(NestedAcquisitionLock))
			{
				bool isLock = IsLock();
				Monitor.Exit(NestedAcquisitionLock);

                return isLock;
			}
			else
			{
            	//Some one called the lock, and it is trying to stablish the lock
            	return false;
			}
        }

		/// <summary>
        /// Creates a transaction that gives the chance to commit or rollback it.
        /// </summary>
        /// <returns>The created transaction.</returns>
        public virtual Transaction CreateTransaction()
        {
            return new Transaction(this);
        }

		/// <summary>
        /// Creates a locker object that gives the chance to the usage of a database transaction after when the calls to <see cref="TransactionLockBase.Commit"/> method.
        /// </summary>
        /// <param name="connection">The connection object to retrieve the database transaction.</param>
        /// <returns>The created locker object.</returns>
        /// <exception cref="ArgumentNullException"><b>connection</b> has null reference.</exception>
        public virtual DbTransactionLock CreateDbTransactionLock(IDbConnection connection)
        {
            ArgumentValidator.ValidateNotNull(connection, "connection");
            return new DbTransactionLock(this, connection);
        }

        /// <summary>
        /// Creates a locker object that gives the chance to the postponement of the <see cref="IEventInvocator.Invoke"/> method.
        /// </summary>
        /// <returns>The created object.</returns>
        public virtual EventsLock CreateEventsLock()
        {
            return new EventsLock(this);
        }

        /// <summary>
        /// Creates a object to allow simple locking mechanism.
        /// </summary>
        public virtual IDisposable CreateSimpleLock()
        {
        	// Shares the monitor with the nested locks, so a simple lock also makes events from
        	// other threads skip the queue.
        	return LockingUtility.CreateLock(NestedAcquisitionLock);
        }

        /// <summary>
        /// Creates an <see cref="EventsData"/> instance.
        /// </summary>
        internal void CreateEventsData()
        {
            EventDataList = new EventsData();
        }

		/// <summary>
        /// Commits the current transaction.
        /// </summary>
        internal void CommitDbTransaction()
        {
            // Throws NullReferenceException if no transaction was created; Transaction checks
            // HasDbTransaction before calling.
            CurrentTransaction.Commit();
        }

		/// <summary>
        /// Rollbacks the current transaction.
        /// </summary>
        internal void RollbackDbTransaction()
        {
            CurrentTransaction.Rollback();
            Logger.Debug("Database transaction rollbacked.");
            // Listeners are notified only after the rollback succeeds; if the rollback throws, no
            // event is raised.
            OnTransactionRollbacked(new TransactionRollbackedEventArgs());
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Raises the event <see cref="TransactionRollbacked"/> .
        /// </summary>
        private void OnTransactionRollbacked(TransactionRollbackedEventArgs eventArgs)
        {
            // The delegate is copied to a local first, so a concurrent remove cannot null it
            // between the check and the call.
            EventHandler<TransactionRollbackedEventArgs> rollbackedTransaction = this.RollbackedTransactionEventHandler;

            if (rollbackedTransaction != null)
            {
                rollbackedTransaction(this, eventArgs);
            }
        }
    }

	/// <summary>
    /// Represents a transaction that can be committed or rollbacked depending of the current state of the transaction.
    /// </summary>
    public class Transaction : TransactionLockBase
    {
		/// <summary>
        /// Creates an instance of the class <see cref="Transaction"/>.
        /// </summary>
        /// <param name="lockingManager">Specifies the transaction manager.</param>
        internal Transaction(LockingManager lockingManager) : base(lockingManager)
        {
        }

        /// <summary>
        /// Commits a transaction that may or may not have an associated physical transaction.
        /// </summary>
        protected override void CommitTransaction()
        {
            // A Transaction that enlisted no commands has no physical transaction, and committing
            // would dereference null.
            if(LockingManager.HasDbTransaction())
            {
                base.CommitTransaction();
            }
        }

        /// <summary>
        /// Rollbacks a transaction that may or may not have an associated physical transaction.
        /// </summary>
        protected override void RollBackTransaction()
        {
        	if (LockingManager.HasDbTransaction())
			{
                base.RollBackTransaction();
			}
        }
    }
}
