using System;
using Teldera.DataStore.Locking;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// DataStoreManager.
    /// </summary>
    public class DataStoreManager : IDisposable
    {
        /// <summary>
        /// Groups the per-entity stores. One LockingManager is shared with the item-tag store and
        /// supplies all transactions.
        /// </summary>
        private readonly LockingManager m_LockingManager;
        private readonly ItemStore m_ItemStore;
        private readonly TagStore m_TagStore;
        /// <summary>
        /// When built from DAOs, this store gets the same locking manager and tag DAO that back the
        /// tag store.
        /// </summary>
        private readonly ItemTagStore m_ItemTagStore;
        private readonly UserDataStore m_UserDataStore;
        private readonly RecordStore m_RecordStore;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lockingManager">An <see cref="LockingManager"/>.</param>
        /// <param name="itemDAO">An <see cref="IItemDAO"/>.</param>
        /// <param name="tagDAO">An <see cref="ITagDAO"/>.</param>
        /// <param name="itemTagDAO">An <see cref="IItemTagDAO"/>.</param>
        /// <param name="userDataDAO">An <see cref="IUserDataDAO"/>.</param>
        /// <param name="recordDao">An <see cref="IRecordDAO"/>.</param>
        public DataStoreManager(LockingManager lockingManager, IItemDAO itemDAO, 
            ITagDAO tagDAO, IItemTagDAO itemTagDAO, IUserDataDAO userDataDAO, IRecordDAO recordDao) :
            this(lockingManager, new ItemStore(itemDAO), new TagStore(tagDAO), 
                new ItemTagStore(itemTagDAO, lockingManager, tagDAO), new UserDataStore(userDataDAO), new RecordStore(recordDao))
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lockingManager">An <see cref="LockingManager"/>.</param>
        /// <param name="itemStore">An <see cref="ItemStore"/>.</param>
        /// <param name="tagStore">A <see cref="TagStore"/>.</param>
        /// <param name="itemTagStore">An <see cref="ItemTagStore"/>.</param>
        /// <param name="userDataStore">An <see cref="UserDataStore"/>.</param>
        /// <param name="recordStore">A <see cref="RecordStore"/>.</param>
        public DataStoreManager(LockingManager lockingManager, ItemStore itemStore,
            TagStore tagStore, ItemTagStore itemTagStore, UserDataStore userDataStore, RecordStore recordStore)
        {
            // Every dependency is required; a null one fails construction before any field is set.
            ArgumentValidator.ValidateNotNull(lockingManager, "lockingManager");
            ArgumentValidator.ValidateNotNull(itemStore, "itemStore");
            ArgumentValidator.ValidateNotNull(tagStore, "tagStore");
            ArgumentValidator.ValidateNotNull(itemTagStore, "itemTagStore");
            ArgumentValidator.ValidateNotNull(userDataStore, "userDataStore");
            ArgumentValidator.ValidateNotNull(recordStore, "recordStore");

            m_LockingManager = lockingManager;
            m_ItemStore = itemStore;
            m_TagStore = tagStore;
            m_ItemTagStore = itemTagStore;
            m_UserDataStore = userDataStore;
            m_RecordStore = recordStore;
        }

        /// <summary>
        /// Gets the <see cref="TagStore"/>.
        /// </summary>
        public TagStore Tag
        {
            get { return m_TagStore; }
        }

        /// <summary>
        /// Gets the <see cref="ItemTagStore"/>.
        /// </summary>
        public ItemTagStore ItemTag
        {
            get { return m_ItemTagStore; }
        }

        /// <summary>
        /// Gets the <see cref="UserDataStore"/>.
        /// </summary>
        public UserDataStore UserData
        {
            get { return m_UserDataStore; }
        }

        /// <summary>
        /// Gets the <see cref="ItemStore"/>.
        /// </summary>
        public ItemStore Item
        {
            get { return m_ItemStore; }
        }

        /// <summary>
        /// Gets the <see cref="RecordStore"/>.
        /// </summary>
        public RecordStore Record
        {
            get { return m_RecordStore; }
        }


        /// <summary>
        /// Creates a transaction.
        /// </summary>
        public Transaction CreateTransaction()
        {
            // The shared locking manager creates the transaction. On rollback it raises
            // TransactionRollbacked, which CachedRelatedTagDAOs uses to reload its tag cache.
            return m_LockingManager.CreateTransaction();
        }

        /// <summary>
        /// Closes the DAOs.
        /// </summary>
        public virtual void Dispose()
        {
           // Each store is closed in its own try block and exceptions are swallowed. A failure in
           // one store does not stop the later ones from being closed, and none of these failures
           // leaves Dispose. Order: items, tags, item-tags, user data.
           try
            {
                m_ItemStore.Dispose();
            }
            catch (Exception)
            {
            }

            try
            {
                m_TagStore.Dispose();
            }
            catch (Exception)
            {
            }

            try
            {
                m_ItemTagStore.Dispose();
            }
            catch (Exception)
            {
            }

            try
            {
                m_UserDataStore.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
