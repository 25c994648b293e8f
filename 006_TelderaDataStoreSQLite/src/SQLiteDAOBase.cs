using System;
using System.Data;
using Teldera.DataStore.Locking;
using Teldera.SQLite;
using Teldera.Utility;

namespace Teldera.DataStore.SQLite
{
    /// <summary>
    /// Base of the SQLite DAOs: the shared connection, the locks and the deferred events.
    /// </summary>
    public abstract class SQLiteDAOBase : IDisposable, IEventInvocator
    {
        private readonly SQLiteConnectionManager m_ConnectionManager;
        private readonly LockingManager m_LockingManager;

        protected SQLiteDAOBase(SQLiteConnectionManager connectionManager, LockingManager lockingManager)
        {
            ArgumentValidator.ValidateNotNull(connectionManager, "connectionManager");
            ArgumentValidator.ValidateNotNull(lockingManager, "lockingManager");

            m_ConnectionManager = connectionManager;
            m_LockingManager = lockingManager;
        }

        /// <summary>
        /// The connection belongs to the connection manager, which the store manager disposes.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Raises an event deferred by <see cref="InvokeEvent"/>; DAOs with events override it.
        /// </summary>
        public virtual void Invoke(EventArgs eventArgs)
        {
            throw new ArgumentException(Strings.Store_InvalidEventArgs, eventArgs.GetType().FullName);
        }

        protected IDbConnection GetConnection()
        {
            return m_ConnectionManager.GetConnection();
        }

        /// <summary>
        /// Does nothing: the one connection is shared by all DAOs and by the transaction that may
        /// enclose the call.
        /// </summary>
        protected static void CloseConnection(IDbConnection connection)
        {
        }

        protected DbTransactionLock CreateDbTransactionLock(IDbConnection connection)
        {
            return m_LockingManager.CreateDbTransactionLock(connection);
        }

        protected static void ApplyTransaction(DbTransactionLock transactionLock, IDbCommand command)
        {
            transactionLock.ApplyTransaction(command);
        }

        protected static void Commit(DbTransactionLock transactionLock)
        {
            transactionLock.Commit();
        }

        /// <summary>
        /// A lock for statements run without a transaction of their own.
        /// </summary>
        protected IDisposable CreateDbLock()
        {
            return m_LockingManager.CreateEventsLock();
        }

        /// <summary>
        /// Raises an event, or defers it until the outermost lock is released.
        /// </summary>
        protected void InvokeEvent(EventArgs eventArgs)
        {
            m_LockingManager.InvokeEvent(this, eventArgs);
        }
    }
}
