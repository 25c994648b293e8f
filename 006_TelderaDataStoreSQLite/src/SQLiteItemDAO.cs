/*
 * Stores, updates, deletes, searches and counts Item records in one SQLite table, and raises a
 * created, updated or deleted event after each successful write. Each write method takes a
 * connection, opens a transaction lock, runs its statements on one reused command and commits. It
 * then sets the items' persistence flags and, after the lock is released, raises the matching
 * event through InvokeEvent, whose arguments Invoke routes to ItemsCreated, ItemsUpdated or
 * ItemsDeleted. The read methods use a plain lock with no transaction. GetKeys fills in the
 * database key of items whose key is not known after a write, looking them up by id, source and
 * type. Every failure is logged and rethrown as a DataStoreException, and the connection is closed
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

using log4net;
using Teldera.DataStore;
using Teldera.DataStore.Locking;
using Teldera.Entities;
using Teldera.Search;
using Teldera.SQLite;
using Teldera.Utility;
using Teldera.Utility.Entities;
using Wintellect.PowerCollections;
using SearchOption = Teldera.Search.SearchOption;

namespace Teldera.DataStore.SQLite
{
    public class SQLiteItemDAO: SQLiteDAOBase, IItemDAO
    {
        /// <summary>
        /// Composite lookup key made of an item's id, source and type as strings, used to match
        /// items against old items and against rows read back from the database.
        /// </summary>
        private sealed class ItemKey
        {
            #region Constructors
            public ItemKey(string id, string source, string type)
            {
                this.id = id;
                this.source = source;
                this.type = type;
            }
            #endregion

            #region Object methods and properties
            public override int GetHashCode()
            {
                // Equal keys have equal strings in all three fields, so XOR of the three string
                // hashes gives equal hashes for equal keys.
                return id.GetHashCode() ^ source.GetHashCode() ^ type.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj is ItemKey)
                {
                    ItemKey o = (ItemKey)obj;
                    return id.Equals(o.id) && source.Equals(o.source) && type.Equals(o.type);
                }

                return false;
            }
            #endregion

            #region Private fields
            private string id;
            private string source;
            private string type;
            #endregion
        }

        #region Constructors
        public SQLiteItemDAO(SQLiteConnectionManager connectionManager, LockingManager lockingManager): 
            base(connectionManager, lockingManager)
        {
        }
        #endregion

        #region Static constructor
        static SQLiteItemDAO()
        {
            // The statement uses positional "?" parameters, so UpdateItem must add its values in
            // exactly this order: the six data columns, then Source, Type and ID.
            string sqlUpdate = 
                "update [{0}] set [Path]=?, [Description]=?, [Person]=?, [Date]=?, [Info]=?, [Data]=? " + 
                "where [Source]=? and [Type]=? and [ID]=?";
            // The template contains only {0}, so only the table name is substituted; the remaining
            // column arguments do not change the text.
            SQLiteItemDAO.sqlUpdateItems = String.Format(sqlUpdate, SQLiteConstants.TABLE_ITEM, SQLiteConstants.COLUMN_ITEM_PATH, 
                SQLiteConstants.COLUMN_ITEM_DESCRIPTION, SQLiteConstants.COLUMN_ITEM_PERSON, SQLiteConstants.COLUMN_ITEM_DATE,
                SQLiteConstants.COLUMN_ITEM_INFO, SQLiteConstants.COLUMN_ITEM_DATA, SQLiteConstants.COLUMN_ITEM_SOURCE, 
                SQLiteConstants.COLUMN_ITEM_TYPE, SQLiteConstants.COLUMN_ITEM_ID);

            // DeleteItems binds Source, Type and ID in this order to match the three placeholders.
            string sqlDelete = "delete from [{0}] where [Source]=? and [Type]=? and [ID]=?";
            SQLiteItemDAO.sqlDeleteItems = String.Format(sqlDelete, SQLiteConstants.TABLE_ITEM, SQLiteConstants.COLUMN_ITEM_SOURCE, 
                SQLiteConstants.COLUMN_ITEM_TYPE, SQLiteConstants.COLUMN_ITEM_ID);

            logger = LogManager.GetLogger(typeof(SQLiteItemDAO));
        }
        #endregion

        #region Public events
        public event EventHandler<ItemsCreatedEventArgs> ItemsCreated;
        public event EventHandler<ItemsDeletedEventArgs> ItemsDeleted;
        public event EventHandler<ItemsUpdatedEventArgs> ItemsUpdated;
        #endregion
        #region IItemDAO methods and properties

        /// <summary>
        /// Inserts each item and treats a zero affected-row count as an item that already exists,
        /// updating such items when updateExisting is true. All items are flagged persistent after
        /// the commit.
        /// </summary>
        public void CreateItems(IEnumerable<Item> items, bool updateExisting)
        {
            ArgumentValidator.ValidateList(items, "items"); // throws exception if it is null or empty
            int count = EntitiesValidator.CheckItems(items); // throws exception if some items are null
            // Zero valid items means nothing to write, so no connection is opened and no event is
            // raised.
            if (count == 0)
            {
                return;
            }

            IDbConnection connection = null;
            try
            {
                connection = GetConnection();
                IList<Item> insertedItems = new List<Item>();
                IList<Item> updateableItems = new List<Item>();
                using (DbTransactionLock transaction = CreateDbTransactionLock(connection))
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        SQLiteDAOBase.ApplyTransaction(transaction, command);                        

                        // The insert text is set once and reused for every item; only the
                        // parameters change between iterations.
                        command.CommandText = String.Format(SQLiteConstants.INSERT_ITEM_FORMAT, SQLiteConstants.COLUMNS_LIST_ITEM);
                        foreach (Item item in items)
                        {
                            command.Parameters.Clear();
                            // Parameter order must match the column order of COLUMNS_LIST_ITEM in
                            // the insert statement, because the parameters are positional.
                            SQLUtility.AddParameter(command, null, item.Id, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Path, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Source, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Type, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Description, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Person, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Date, DbType.DateTime);
                            SQLUtility.AddParameter(command, null, item.Info, DbType.String);
                            SQLUtility.AddParameter(command, null, Serialize(item.Data), DbType.Binary);
                            int result = command.ExecuteNonQuery();
                            if (result == 0)
                            {
                                updateableItems.Add(item);
                            }
                            else
                            {
                                insertedItems.Add(item);
                            }
                        }

                        // Keys of inserted rows are taken from the last insert id, counting
                        // backwards. For example, with three inserted items and a last id of 10,
                        // the third item gets key 10, the second 9 and the first 8.
                        long id = SQLiteUtility.GetLastInsertId(command);
                        for (int index = 0; index < insertedItems.Count; index++)
                        {
                            insertedItems[insertedItems.Count - 1 - index].Key = id - index;
                        }

                        if (updateExisting)
                        {
                            // UpdateItem resets CommandText and the parameters, so the same
                            // command can be reused after the insert loop.
                            foreach (Item item in updateableItems)
                            {
                                UpdateItem(command, item);
                            }
                        }
                        // Runs whether or not updateExisting is set, so items that already existed
                        // get their stored key even when they are not overwritten.
                        GetKeys(command, updateableItems);
                    }

                    // Commit comes before the flags are set, so a failed commit leaves the
                    // persistence flags unchanged.
                    Commit(transaction);
                    EntityUtility.SetPersistenceFlag(items, true);
                }

                if (insertedItems.Count > 0)
                {
                    // The event gets a copy of the list, and it is raised only after the
                    // transaction lock has been disposed.
                    InvokeEvent(new ItemsCreatedEventArgs(new List<Item>(insertedItems)));
                }

                if (updateExisting && updateableItems.Count > 0)
                {
                    // The old-items list in the update event is empty, because CreateItems has no
                    // old values for these items.
                    InvokeEvent(new ItemsUpdatedEventArgs(new List<Item>(), new List<Item>(updateableItems)));
                }
            }
            catch (Exception exc)
            {
                logger.Error(Teldera.Utility.Strings.Store_CreatedItems_Failed, exc);
                throw new DataStoreException(Teldera.Utility.Strings.Store_CreatedItems_Failed, exc);
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Writes each new item whose properties differ from its matching old item, or that has no
        /// matching old item. Unchanged items are skipped and cause no write or event.
        /// </summary>
        public void UpdateItems(IEnumerable<Item> oldItems, IEnumerable<Item> newItems)
        {
            ArgumentValidator.ValidateList(oldItems, "oldItems"); // throws exception if it is null or empty
            ArgumentValidator.ValidateList(newItems, "newItems"); // throws exception if it is null or empty
            EntitiesValidator.CheckItems(oldItems); // throws exception if some items are null
            int count = EntitiesValidator.CheckItems(newItems); // throws exception if some items are null
            if (count == 0)
            {
                return;
            }

            // If old items repeat an id, source and type, the later one replaces the earlier in
            // the map.
            IDictionary<ItemKey, Item> map = new Dictionary<ItemKey, Item>();
            foreach (Item item in oldItems)
            {
                map[new ItemKey(item.Id, item.Source, item.Type.ToString())] = item;
            }

            IDbConnection connection = null;
            try
            {
                connection = GetConnection();                
                // UpdateItem returning false (no row changed) puts a pair in updatedItems, while
                // true (exactly one row changed) puts it in insertedItems. The names are used as
                // they stand; only the pairs in insertedItems are reported in the event.
                Set<Pair<Item, Item>> updatedItems = new Set<Pair<Item, Item>>();
                Set<Pair<Item, Item>> insertedItems = new Set<Pair<Item, Item>>();
                using (DbTransactionLock transaction = CreateDbTransactionLock(connection))
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        SQLiteDAOBase.ApplyTransaction(transaction, command);

                        // try to update items using the list of old items            
                        foreach (Item newItem in newItems)
                        {
                            ItemKey key = new ItemKey(newItem.Id, newItem.Source, newItem.Type.ToString());
                            Item oldItem = map.ContainsKey(key) ? map[key] : null;
                            Pair<Item, Item> pair = new Pair<Item, Item>(oldItem, newItem);
                            if (oldItem == null || !newItem.ArePropertiesEqual(oldItem))
                            {
                                if (UpdateItem(command, newItem))
                                {
                                    insertedItems.Add(pair);
                                }
                                else
                                {
                                    updatedItems.Add(pair);
                                }
                            }
                        }

                        // Pairs whose update changed no row have both their old and new item
                        // flagged as not persistent.
                        foreach (Pair<Item, Item> pair in updatedItems)
                        {
                            if (pair.First != null)
                            {
                                EntityUtility.SetPersistenceFlag(pair.First, false);
                            }
                            EntityUtility.SetPersistenceFlag(pair.Second, false);
                        }

                        // fix items that are not part of the list with old items
                        List<Item> keysWereNull = new List<Item>();
                        // For pairs whose update changed a row, the new item takes the old item's
                        // key. New items with no old counterpart are collected so that GetKeys can
                        // read their keys from the database.
                        foreach (Pair<Item, Item> pair in insertedItems)
                        {                            
                            if (pair.First != null)
                            {
                                pair.Second.Key = pair.First.Key;
                                EntityUtility.SetPersistenceFlag(pair.First, false);
                            }
                            else
                            {
                                keysWereNull.Add(pair.Second);
                            }

                            EntityUtility.SetPersistenceFlag(pair.Second, true);
                        }
                        GetKeys(command, keysWereNull);

                    }
                    Commit(transaction);
                }

                // GetLists splits the pairs into a list of old items and a list of new items, and
                // ItemsUpdated carries these two lists.
                if (CollectionsUtility.IsNotEmpty(insertedItems))
                {
                    // create a list of the fired objects
                    Pair<IList<Item>, IList<Item>> itemLists = CollectionsUtility.GetLists(insertedItems);                
                
                    // fire event with list of old items and list of new items
                    InvokeEvent(new ItemsUpdatedEventArgs(itemLists.First, itemLists.Second));
                }
            }
            catch (Exception exc)
            {
                logger.Error(Teldera.Utility.Strings.Store_UpdateItems_Failed, exc);
                throw new DataStoreException(Teldera.Utility.Strings.Store_UpdateItems_Failed, exc);
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Deletes each item by source, type and id in one transaction. The deleted event lists
        /// only the items that removed at least one row.
        /// </summary>
        public void DeleteItems(IEnumerable<Item> items)
        {
            ArgumentValidator.ValidateList(items, "items"); // throws exception if it is null or empty
            int count = EntitiesValidator.CheckItems(items); // throws exception if some items are null
            if (count == 0)
            {
                return;
            }

            IDbConnection connection = null;
            try
            {
                connection = GetConnection();
                IList<Item> deletedItems = new List<Item>();
                using (DbTransactionLock transaction = CreateDbTransactionLock(connection))
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        SQLiteDAOBase.ApplyTransaction(transaction, command);

                        foreach (Item item in items)
                        {
                            // CommandText is set on every pass; the parameters are cleared and
                            // rebound for each item.
                            command.CommandText = SQLiteItemDAO.sqlDeleteItems;
                            command.Parameters.Clear();
                            SQLUtility.AddParameter(command, null, item.Source, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Type, DbType.String);
                            SQLUtility.AddParameter(command, null, item.Id, DbType.String);
                            int result = command.ExecuteNonQuery();
                            if (result > 0)
                            {
                                deletedItems.Add(item);
                            }
                        }
                    }

                    Commit(transaction);
                    // All given items are flagged not persistent, including those for which no row
                    // was deleted.
                    EntityUtility.SetPersistenceFlag(items, false);
                }

                if (CollectionsUtility.IsNotEmpty(deletedItems))
                {
                    InvokeEvent(new ItemsDeletedEventArgs(deletedItems));
                }
            }
            catch (Exception exc)
            {
                logger.Error(SQLiteMessages.DeleteItemsFailed, exc);
                throw new DataStoreException(SQLiteMessages.DeleteItemsFailed, exc);
            }
            finally
            {
                CloseConnection(connection);
            }
            
        }

        public IList<Item> GetItems(ISearchQuery query, SearchOption option)            
        {
            // A null query selects every item. The clause is appended to the statement and its
            // values are bound as parameters.
            string clause = query == null ? null : query.ToSqlClause();
            IDbConnection connection = null;
            try
            {
                connection = GetConnection();
                IList<Item> items = new List<Item>();
                // A plain lock rather than a transaction lock, since this method only reads.
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(String.Format(SQLiteConstants.QUERY_ITEM_FORMAT, SQLiteConstants.COLUMNS_LIST_ITEM_ALL, 
                            SQLiteConstants.TABLE_ITEM));
                        if (clause != null)
                        {
                            // The query's parameters are bound after the option clause has been
                            // appended, so the query adds its parameters first and the option adds
                            // its own after them.
                            sb.Append(SQLiteConstants.WHERE).Append(clause);
                        }
                        if (option != null)
                        {
                            option.AppendClause(sb);
                        }

                        command.CommandText = sb.ToString();
                        if (query != null) query.AddParameters(command);
                        if (option != null) option.AddParameters(command);
                        using (IDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                items.Add(EntityMapper.ReadItem(reader));
                            }
                        }
                    }

                    // Every returned item is flagged persistent because it was just read from the
                    // store.
                    EntityUtility.SetPersistenceFlag(items, true);
                }
                return items;
            }
            catch (Exception exc)
            {
                // The failure message includes the SQL clause, or an empty value when the query
                // was null.
                string msg = String.Format(Teldera.Utility.Strings.Store_GetItem_Failed, clause);
                logger.Error(msg, exc);
                throw new DataStoreException(msg, exc);
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Builds a count statement with the same optional WHERE clause as GetItems, but without a
        /// search option, and returns the single scalar value as a long.
        /// </summary>
        public long CountItems(ISearchQuery query)
        {
            string clause = query == null ? null : query.ToSqlClause();
            IDbConnection connection = null;
            try
            {
                connection = GetConnection();
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(String.Format(SQLiteConstants.COUNT_ITEM_FORMAT, SQLiteConstants.COLUMNS_COUNT_ALL, 
                            SQLiteConstants.TABLE_ITEM));
                        if (clause != null)
                        {
                            sb.Append(SQLiteConstants.WHERE).Append(clause);
                        }

                        command.CommandText = sb.ToString();
                        if (query != null) query.AddParameters(command);
                        return (long)command.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc)
            {
                string msg = String.Format(Teldera.Utility.Strings.Store_CountItems_Failed, clause);
                logger.Error(msg, exc);
                throw new DataStoreException(msg, exc);
            }
            finally
            {
                CloseConnection(connection);
            }
        }
        #endregion

        #region EventsDispatcher methods and properties
        /// <summary>
        /// Routes event arguments to the raise method that matches their runtime type. A null
        /// argument or an unknown type throws.
        /// </summary>
        public override void	Invoke(EventArgs eventArgs)
        {
            ArgumentValidator.ValidateNotNull(eventArgs, "eventArgs");
            if (eventArgs is ItemsCreatedEventArgs)
            {
                OnItemsCreated((ItemsCreatedEventArgs)eventArgs);
            }
            else if (eventArgs is ItemsDeletedEventArgs)
            {
                OnItemsDeleted((ItemsDeletedEventArgs)eventArgs);
            }
            else if (eventArgs is ItemsUpdatedEventArgs)
            {    
                OnItemsUpdated((ItemsUpdatedEventArgs)eventArgs);
            }
            else
            {
                throw new ArgumentException(Teldera.Utility.Strings.Store_InvalidEventArgs, eventArgs.GetType().FullName);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Binds the item's data columns, then its Source, Type and ID for the WHERE clause, and
        /// reports whether exactly one row was changed. Zero rows, meaning no such item, returns
        /// false.
        /// </summary>
        private bool UpdateItem(IDbCommand command, Item item)
        {
            command.CommandText = sqlUpdateItems;
            command.Parameters.Clear();
            SQLUtility.AddParameter(command, null, item.Path, DbType.String);
            SQLUtility.AddParameter(command, null, item.Description, DbType.String);
            SQLUtility.AddParameter(command, null, item.Person, DbType.String);
            SQLUtility.AddParameter(command, null, item.Date, DbType.DateTime);
            SQLUtility.AddParameter(command, null, item.Info, DbType.String);
            SQLUtility.AddParameter(command, null, Serialize(item.Data), DbType.Binary);
            // where...
            SQLUtility.AddParameter(command, null, item.Source, DbType.String);
            SQLUtility.AddParameter(command, null, item.Type, DbType.String);
            SQLUtility.AddParameter(command, null, item.Id, DbType.String);
            return command.ExecuteNonQuery() == 1;
        }

        /// <summary>
        /// Reads database keys for the given items in blocks of 50, one OR term per item, and sets
        /// each item's Key. Items without a matching row get -1. For example, 120 items take three
        /// queries covering items 0–49, 50–99 and 100–119.
        /// </summary>
        private void GetKeys(IDbCommand command, IList<Item> items)
        {
            IDictionary<ItemKey, long> map = new Dictionary<ItemKey, long>();
            if (items.Count > 0)
            {
                // query the item and their keys from the database (block size = 50)
                IEnumerator<Item> iterator = items.GetEnumerator();
                // The enumerator is advanced once before the loop so that Current is the first
                // item. It then keeps its position across blocks, so each block binds the next
                // items in list order.
                iterator.MoveNext();
                for (int index = 0; index < items.Count; )
                {
                    int max = Math.Min(index + 50, items.Count);
                    StringBuilder sb = new StringBuilder(SQLiteConstants.WHERE_OR_SOURCE_ID_TYPE);
                    for (int i = index; i < max; i++)
                    {
                        sb.Append(SQLiteConstants.OR_SOURCE_ID_TYPE);
                    }
                    // Drops the trailing three characters left by the final OR term.
                    sb.Remove(sb.Length - 3, 3); // remove last or
                    command.CommandText = sb.ToString();
                    command.Parameters.Clear();
                    for (int i = 0; index < max;)
                    {
                        // Each item binds id, source and type in this order, which has to match
                        // the placeholders in OR_SOURCE_ID_TYPE.
                        SQLUtility.AddParameter(command, null, iterator.Current.Id, DbType.String);
                        SQLUtility.AddParameter(command, null, iterator.Current.Source, DbType.String);
                        SQLUtility.AddParameter(command, null, iterator.Current.Type, DbType.String);
                        iterator.MoveNext();
                        ++index;
                        ++i;
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns 1–3 are read as id, source and type, and column 0 as the
                            // key. A repeated row overwrites the earlier map entry.
                            map[new ItemKey(reader.GetString(1), reader.GetString(2), reader.GetString(3))] = reader.GetInt64(0);
                        }
                    }
                }
            }

            foreach (Item item in items)
            {
                // Type is converted with ToString so the key matches the strings read back from
                // the database.
                ItemKey key = new ItemKey(item.Id, item.Source, item.Type.ToString());
                item.Key = map.ContainsKey(key) ? map[key] : -1;
            }
            
        }

        /// <summary>
        /// Turns the item's data object into bytes with BinaryFormatter for the binary Data column.
        /// A null object is stored as null.
        /// </summary>
        private byte[] Serialize(ISerializable o)
        {
            if (o == null)
            {
                return null;
            }

            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, o);
                bytes = stream.ToArray();
            }

            return bytes;
        }

        private void OnItemsCreated(ItemsCreatedEventArgs e)
        {
            // The handler is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler<ItemsCreatedEventArgs> localEvent = ItemsCreated;
            if (localEvent != null)
            {
                localEvent(this, e);
            }
        }

        private void OnItemsUpdated(ItemsUpdatedEventArgs e)
        {
            EventHandler<ItemsUpdatedEventArgs> localEvent = ItemsUpdated;
            if (localEvent != null)
            {
                localEvent(this, e);
            }
        }

        private void OnItemsDeleted(ItemsDeletedEventArgs e)
        {
            EventHandler<ItemsDeletedEventArgs> localEvent = ItemsDeleted;
            if (localEvent != null)
            {
                localEvent(this, e);
            }
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Built once by the static constructor and shared by all instances.
        /// </summary>
        private static readonly string sqlUpdateItems;
        private static readonly string sqlDeleteItems;
        private static readonly log4net.ILog logger;
        #endregion
    }

}
