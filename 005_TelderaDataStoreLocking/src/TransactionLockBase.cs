using System;
using Teldera.Utility;
using log4net;

namespace Teldera.DataStore.Locking
{
    /// <summary>
    /// Represents a lock for the implementation of a transaction.
    /// </summary>
    public abstract class TransactionLockBase : EventsLock, ITransaction
    {
		/// <summary>
        /// Indicates if the <see cref="Commit"/> method was called.
        /// </summary>
        protected bool commitCalled;

		/// <summary>
        /// Creates an instance of the class <see cref="TransactionLockBase"/>.
        /// </summary>
        /// <param name="handler">Specifies the transaction manager.</param>
        /// <param name="fields">Specifies the object fields to be stored.</param>
        protected TransactionLockBase(LockingManager handler, params object[] fields)
            : base(handler, fields)
        {
        }

		/// <summary>
        /// Mark the current instance as commited.
        /// </summary>
        public virtual void Commit()
        {
            // Only the outermost unit commits, and only when no inner unit asked for a rollback;
            // inner commits just record consent.
            if (LockingManager.IsFirstTransaction() && !LockingManager.IsRollbackRequired())
            {
                CommitTransaction();
            }

            commitCalled = true;
        }

        /// <summary>
        /// Increments the nested transaction counter of the transaction manager.
        /// </summary>
        protected override void OnCreation()
        {
            // The base method is not called because it is empty; DbTransactionLock calls base to
            // reach this increment.
            LockingManager.AddNestedTransaction();
        }

        /// <summary>
        /// There is a chance to apply specific processing just before the disposition of this instance.
        /// </summary>
        protected override void OnDisposition()
        {
            // Read before the finally block decrements the counter; depth 0 means this is the
            // outermost unit.
            bool isFirstTransaction = LockingManager.IsFirstTransaction();

            try
            {
                if (!commitCalled)
                {
                    if (isFirstTransaction)
                    {
                        RollBackTransaction();
                    }
                    else
                    {
                        // An inner unit disposed without Commit cannot roll back the shared
                        // transaction itself, so it flags the outermost unit to roll back.
                        LockingManager.TransactionMustBeRollbacked();
                    }
                }
                else if (isFirstTransaction && LockingManager.IsRollbackRequired())
                {
                    RollBackTransaction();
                }
            }
            finally
            {
                // Always runs, so the depth stays balanced even when the rollback throws.
                LockingManager.RemoveNestedTransaction();
            }
        }

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        protected virtual void CommitTransaction()
        {
            LockingManager.CommitDbTransaction();
        }

        /// <summary>
        /// Rollbacks the transaction.
        /// </summary>
        protected virtual void RollBackTransaction()
        {
            LockingManager.RollbackDbTransaction();
        }
    }

    /// <summary>
    /// Represents the arguments of the event raised when a transaction is rollbacked.
    /// </summary>
    public class TransactionRollbackedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionRollbackedEventArgs"/> class.
        /// </summary>
        public TransactionRollbackedEventArgs()
        {
        }
    }
}
