using Teldera.DataStore.Locking;
using System.Data;
using Teldera.Utility;
using System;
using log4net;

namespace Teldera.DataStore.Locking
{
    /// <summary>
    /// Represents a lock between operations related to the management of transactions of a database.
    /// The <see cref="IDbTransaction"/> transaction is created when the lock is created.
    /// </summary>
    public class DbTransactionLock : TransactionLockBase
    {
        /// <summary>
        /// To indicate if the <see cref="ApplyTransaction"/> method has been called.
        /// </summary>
        private bool ApplyTransactionCalled;

        /// <summary>
        /// Creates an instance of the subclass of the <see cref="DbTransactionLock"/> class.
        /// </summary>
        /// <param name="lockingManager">Specified the transaction manger.</param>
        /// <param name="connection">Specified the connection.</param>
        internal DbTransactionLock(LockingManager lockingManager, IDbConnection connection): base(lockingManager, connection)
        {
        }

        /// <summary>
        /// Gets the connection from the stored data.
        /// </summary>
        /// <returns>Connection to a data source.</returns>
        private IDbConnection GetConnection()
        {
            // Field 0 is the connection passed to the base constructor, so this cast holds only
            // for instances built through the constructor above.
            return (IDbConnection)GetField(0);
        }

        /// <summary>
        /// Applies the current transaction to the passed command.
        /// </summary>
        public void ApplyTransaction(IDbCommand command)
        {
            ArgumentValidator.ValidateNotNull(command, "command");

            // Every command run inside the lock must take the shared transaction; a command
            // without it would run outside the unit of work on the same connection.
            command.Transaction = LockingManager.GetDbTransaction();
            // Commit checks this flag, so at least one command must be enlisted before Commit is
            // allowed.
            ApplyTransactionCalled = true;
        }

        /// <summary>
        /// Creates the database transaction for the stored connection.
        /// </summary>
        protected override void OnCreation()
        {
            // The base call increments the nested transaction counter before the physical
            // transaction is begun, so nesting is counted even if BeginTransaction throws.
            base.OnCreation();

            // Only the first lock on the manager begins a transaction; nested locks reuse it,
            // because CreateDbTransaction does nothing when one already exists.
            LockingManager.CreateDbTransaction(GetConnection());
        }

        /// <summary>
        /// Commits the database transaction. Before this operation, the <see cref="ApplyTransaction"/> method must have been called.
        /// <exception cref="InvalidOperationException">The <see cref="ApplyTransaction"/> method has not been called.</exception>
        /// </summary>
        public override void Commit()
        {
            // Committing before any command was enlisted is refused, since nothing would be known
            // to have run in the transaction.
            if (!ApplyTransactionCalled)
            {
                throw new InvalidOperationException("No IDbTransaction were associated to the connection or the IDbConnection Commit method was not called before any query execution."); 
            }

            base.Commit();
        }
    }
}
