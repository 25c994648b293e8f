/*
 * Reads, adds and removes rows of the TelderaItemTags table, which links items to tags by their
 * keys. Each public method validates its arguments before the try block, then gets a connection
 * and holds the database lock while it runs one or more parameterized commands. The methods that
 * take a list split it into chunks of at most 50 keys and run one statement per chunk, all on the
 * same command object. The two lookup methods combine the chunk results into a union or an
 * intersection in memory. Every failure inside the try block is logged and rethrown as a
 * DataStoreException, and the connection is closed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Wintellect.PowerCollections;
using Teldera.DataStore.Locking;
using Teldera.SQLite;
using Teldera.Search;
using Teldera.Entities;
using Teldera.Utility;
using Teldera.Utility.Entities;
using log4net;

namespace Teldera.DataStore.SQLite
{
    /// <summary>
    /// Data access for the TelderaItemTags link table. Every public method gets a connection, then
    /// takes the database lock, and wraps any failure in a DataStoreException after logging it.
    /// </summary>
    public class SQLiteItemTagDAO : SQLiteDAOBase, IDisposable, IItemTagDAO
    {
        /// <summary>
        /// One logger shared by every instance of the class; each catch block writes the caught
        /// exception to it before wrapping it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof (SQLiteItemTagDAO));

        /// <summary>
        /// Both managers go to the base class; the GetConnection, CreateDbLock and CloseConnection
        /// calls below are inherited from it.
        /// </summary>
        public SQLiteItemTagDAO(SQLiteConnectionManager connectionManager, LockingManager lockingManager)
            : base(connectionManager, lockingManager)
        {
        }

        /// <summary>
        /// Adds one row per (item, tag) pair in the dictionary. Validation and persistence happen
        /// before any connection is opened, so argument errors escape as they are rather than as a
        /// DataStoreException. An item whose tag list is empty adds no rows.
        /// </summary>
        public void AttachTagsToItems(IDictionary<Item, IList<Tag>> itemTags)
        {
            ArgumentValidator.ValidateNotNull(itemTags, "itemTags");
            ArgumentValidator.ValidateList(itemTags.Keys, "itemTags.Keys");
            foreach (Item item in itemTags.Keys)
            {
                ArgumentValidator.ValidateList(itemTags[item], "itemTags[item]");
            }
            // Items and tags are made persistent first so that the keys bound into the INSERT
            // below refer to stored rows.
            EntityMapper.EnsureItemsPersisted(itemTags.Keys);
            foreach (Item item in itemTags.Keys)
            {
                EntityMapper.EnsureTagsPersisted(itemTags[item]);
            }

            IDbConnection connection = null;

            try
            {
                connection = GetConnection();
                // The lock is held across the whole nested loop, so all the inserts run under a
                // single lock and not one lock per row.
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // The statement text is set once; only the parameter values change for
                        // each pair.
                        const string statement =
                            "INSERT INTO TelderaItemTags (ItemId, TagId) VALUES (@param_itemId, @param_tagKey);";
                        command.CommandText = statement;

                        foreach (Item item in itemTags.Keys)
                        {
                            foreach (Tag tag in itemTags[item])
                            {
                                // The same command is reused for every pair, so the previous
                                // pair's parameters must be removed; without this the parameter
                                // names would pile up as duplicates.
                                command.Parameters.Clear();

                                SQLUtility.AddParameter(command, "@param_itemId", item.Key, DbType.Int64);
                                SQLUtility.AddParameter(command, "@param_tagKey", tag.Key, DbType.Int64);

                                command.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Only failures inside the try block reach here; exceptions from the validation
                // and persistence calls above are thrown before it.
                log.Error("，ｎｏｔ ａｔｔａｃｈａｂｌｅ．", exception);
                throw new DataStoreException("，ｎｏｔ ａｔｔａｃｈａｂｌｅ．", exception);
            }
            finally
            {
                // Runs on success and on failure. If GetConnection threw, the connection is still
                // null when it is passed here.
                SQLiteDAOBase.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Deletes every link row for the given tags, whatever item they point to. The count
        /// returned by ValidateList sets the loop bound, so it must equal the number of tags the
        /// enumerator yields.
        /// </summary>
        public void DetachTagsFromAllItems(IEnumerable<Tag> tags)
        {
            int count = ArgumentValidator.ValidateList(tags, "tags");

            IDbConnection connection = null;

            try
            {
                connection = GetConnection();
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // The enumerator is advanced once before the loop because Current is only
                        // valid after the first MoveNext. It then moves in step with the index i
                        // across all chunks.
                        IEnumerator<Tag> tagEnum = tags.GetEnumerator();
                        tagEnum.MoveNext();

                        // query no more than 50 at a time
                        for (int startPos = 0; startPos < count;)
                        {
                            // With 120 tags the chunks are [0,50), [50,100) and [100,120), which
                            // gives three DELETE statements with 50, 50 and 20 placeholders.
                            int endPos = Math.Min(startPos + 50, count);

                            // Create statement.
                            StringBuilder queryString = new StringBuilder(string.Format("DELETE FROM {0}", "TelderaItemTags"));
                            queryString.AppendFormat(" WHERE {0} IN (", "TagId");

                            for (int i = startPos; i < endPos; i++)
                            {
                                // Placeholder names use the absolute index, so the second chunk
                                // uses @param_50 to @param_99. The binding loop below builds the
                                // same names from the same i, and the two loops must stay in
                                // agreement.
                                queryString.AppendFormat("@param_{0}", i);

                                // A separator is added after every placeholder except the last one
                                // in the chunk, which avoids a trailing comma before the closing
                                // parenthesis.
                                if (i + 1 < endPos)
                                {
                                    queryString.Append(", ");
                                }
                            }

                            queryString.Append(");");

                            // Execute query.
                            command.CommandText = queryString.ToString();
                            // This clears the previous chunk's parameters; otherwise they would
                            // stay bound alongside the new names.
                            command.Parameters.Clear();

                            for (int i = startPos; i < endPos; i++)
                            {
                                SQLUtility.AddParameter(command, string.Format("@param_{0}", i), tagEnum.Current.Key, DbType.Int64);
                                // The enumerator advances after each bind. After the final tag
                                // MoveNext returns false, and Current is not read again because
                                // the loop bound has been reached.
                                tagEnum.MoveNext();
                            }

                            // Each chunk runs as its own statement, so earlier chunks have already
                            // been deleted when a later one is executed.
                            command.ExecuteNonQuery();

                            startPos = endPos;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("，ｎｏｔ ｄｅｔａｃｈａｂｌｅ．", exception);
                throw new DataStoreException("，ｎｏｔ ｄｅｔａｃｈａｂｌｅ．", exception);
            }
            finally
            {
                SQLiteDAOBase.CloseConnection(connection);
            }
        }

        public void DetachItemsFromAllTags(IEnumerable<Item> items)
        {
            int count = ArgumentValidator.ValidateList(items, "items");

            IDbConnection connection = null;

            try
            {
                connection = GetConnection();
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // The enumerator is primed before the loop, just as in the tag version.
                        IEnumerator<Item> itemEnum = items.GetEnumerator();
                        itemEnum.MoveNext();

                        // query no more than 50 at a time
                        for (int startPos = 0; startPos < count;)
                        {
                            // With 75 items there are two chunks: @param_item_0 to @param_item_49,
                            // then @param_item_50 to @param_item_74.
                            int endPos = Math.Min(startPos + 50, count);

                            // Create statement.
                            StringBuilder queryString = new StringBuilder(string.Format("DELETE FROM {0}", "TelderaItemTags"));
                            queryString.AppendFormat(" WHERE {0} IN (", "ItemId");

                            for (int i = startPos; i < endPos; i++)
                            {
                                queryString.AppendFormat("@param_item_{0}", i);

                                if (i + 1 < endPos)
                                {
                                    queryString.Append(", ");
                                }
                            }

                            queryString.Append(");");

                            // Execute query.
                            command.CommandText = queryString.ToString();
                            command.Parameters.Clear();

                            for (int i = startPos; i < endPos; i++)
                            {
                                // Each parameter name is rebuilt from i to match the placeholder
                                // written above for the same index.
                                SQLUtility.AddParameter(command, string.Format("@param_item_{0}", i), itemEnum.Current.Key, DbType.Int64);
                                itemEnum.MoveNext();
                            }

                            command.ExecuteNonQuery();

                            startPos = endPos;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("，ｎｏｔ ｄｅｔａｃｈａｂｌｅ．", exception);
                throw new DataStoreException("，ｎｏｔ ｄｅｔａｃｈａｂｌｅ．", exception);
            }
            finally
            {
                SQLiteDAOBase.CloseConnection(connection);
            }
        }

        /// <summary>
        /// For each item, deletes only the links to the tags listed for it. Keys are checked for
        /// null, but items and tags are not checked for persistence. Tags are read by list index,
        /// so no enumerator is needed.
        /// </summary>
        public void DetachTagsFromItems(IDictionary<Item, IList<Tag>> itemTags)
        {
            ArgumentValidator.ValidateNotNull(itemTags, "itemTags");

            foreach (Item item in itemTags.Keys)
            {
                ArgumentValidator.ValidateNotNull(item, "itemTags.Keys");
                ArgumentValidator.ValidateList(itemTags[item], "itemTags[item]");
            }

            IDbConnection connection = null;

            try
            {
                connection = GetConnection();
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // Iterate through items.
                        foreach (Item item in itemTags.Keys)
                        {
                            // Get tags for given item.
                            IList<Tag> tags = itemTags[item];

                            // query no more than 50 at a time
                            for (int startPos = 0; startPos < tags.Count;)
                            {
                                // The chunking runs again for each item, starting at 0. An item
                                // with 60 tags gets two statements, and an item with no tags gets
                                // none.
                                int endPos = Math.Min(startPos + 50, tags.Count);

                                // Create statement.
                                StringBuilder queryString = new StringBuilder(string.Format("DELETE FROM {0}",
                                                                                            "TelderaItemTags"));
                                // Every chunk's statement for an item uses the same @param_itemId,
                                // which is bound again after each Clear below.
                                queryString.AppendFormat(" WHERE {0} = @param_itemId", "ItemId");
                                queryString.AppendFormat(" AND {0} IN (", "TagId");

                                for (int i = startPos; i < endPos; i++)
                                {
                                    queryString.AppendFormat("@param_{0}", i);

                                    if (i + 1 < endPos)
                                    {
                                        queryString.Append(", ");
                                    }
                                }

                                queryString.Append(");");

                                // Execute query.
                                command.CommandText = queryString.ToString();
                                command.Parameters.Clear();

                                // This must be added after Clear. Without it the item condition
                                // would have no value for the second and later chunks.
                                SQLUtility.AddParameter(command, "@param_itemId", item.Key, DbType.Int64);

                                for (int i = startPos; i < endPos; i++)
                                {
                                    // Placeholder names restart at @param_0 for each item, but
                                    // they do not clash because Clear runs before every statement.
                                    SQLUtility.AddParameter(command, string.Format("@param_{0}", i), tags[i].Key, DbType.Int64);
                                }

                                command.ExecuteNonQuery();

                                startPos = endPos;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("，ｎｏｔ ａｔｔａｃｈａｂｌｅ．", exception);
                throw new DataStoreException("，ｎｏｔ ａｔｔａｃｈａｂｌｅ．", exception);
            }
            finally
            {
                SQLiteDAOBase.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Both arguments are checked for null and then passed to the entity checks. Validation
        /// failures are thrown before the try block and are not wrapped.
        /// </summary>
        public bool IsTagAttachedToItem(Tag tag, Item item)
        {
            ArgumentValidator.ValidateNotNull(tag, "tag");
            ArgumentValidator.ValidateNotNull(item, "item");
            EntitiesValidator.CheckTag(tag);
            EntitiesValidator.CheckItem(item);

            IDbConnection connection = null;

            try
            {
                connection = GetConnection();
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // COUNT with no GROUP BY gives a single row even when no rows match, so
                        // the value is 0 rather than an empty result.
                        command.CommandText = "SELECT COUNT(TagId) FROM TelderaItemTags WHERE ItemId = @param_itemId AND TagId = @param_tagKey;";

                        SQLUtility.AddParameter(command, "@param_itemId", item.Key, DbType.Int64);
                        SQLUtility.AddParameter(command, "@param_tagKey", tag.Key, DbType.Int64);

                        using (IDataReader reader = command.ExecuteReader())
                        {
                            // Returns true only when at least one matching link row exists. The
                            // Read check also covers a result with no rows.
                            return reader.Read() && reader.GetInt64(0) > 0;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("，ｎｏｔ ｄｅｔθｃｔａｂｌｅ．", exception);
                throw new DataStoreException("，ｎｏｔ ｄｅｔθｃｔａｂｌｅ．", exception);
            }
            finally
            {
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Returns the tags linked to any item (Union) or to every item (any other composition
        /// type) in the input. An empty input returns an empty list before the composition type is
        /// checked, so an invalid constant is only rejected when there are items.
        /// </summary>
        public IList<Tag> GetAttachedTags(IEnumerable<Item> items, CompositionType compositionType)
        {
            int count = ArgumentValidator.ValidateList(items, "items");

            if (count == 0)
            {
                return new List<Tag>();
            }

            EntitiesValidator.CheckItems(items);

            ArgumentValidator.ValidateEnumConstant(compositionType, "compositionType");

            IDbConnection connection = null;

            // Will hold union or intersection of query results.
            Set<Tag> tags;

            try
            {
                // A set is used so that a tag found in more than one chunk appears only once in a
                // union.
                tags = new Set<Tag>();

                connection = GetConnection();
                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // Enumerator for parameters.
                        IEnumerator<Item> itemEnum = items.GetEnumerator();
                        // The enumerator is primed before the loop so that Current holds the first
                        // item when binding starts.
                        itemEnum.MoveNext();

                        // query no more than 50 at a time
                        for (int startPos = 0; startPos < count;)
                        {
                            int endPos = Math.Min(startPos + 50, count);

                            // Create statement.
                            StringBuilder queryString = new StringBuilder(string.Format("SELECT DISTINCT {3}.{0}, {3}.{1}, {3}.{2} FROM TelderaTags {3}", "Id", "Name", "Description", "tag"));
                            queryString.AppendFormat(" INNER JOIN {0} ON {2}.{3} = {0}.{1} WHERE {0}.{4} IN (", "TelderaItemTags", "TagId", "tag", "Id", "ItemId");

                            for (int i = startPos; i < endPos; i++)
                            {
                                queryString.AppendFormat("@param_item_{0}", i);

                                if (i < endPos - 1)
                                {
                                    queryString.Append(", ");
                                }
                            }

                            // The threshold counts how many different items from this chunk a tag
                            // is linked to. A threshold of 1 means linked to any of them, and a
                            // threshold equal to the chunk size means linked to all of them.
                            queryString.Append(") GROUP BY tag.Id HAVING COUNT(DISTINCT TelderaItemTags.ItemId) >= @param_compositionOrdering;");

                            // Execute query.
                            command.CommandText = queryString.ToString();
                            command.Parameters.Clear();

                            for (int i = startPos; i < endPos; i++)
                            {
                                SQLUtility.AddParameter(command, string.Format("@param_item_{0}", i), itemEnum.Current.Key, DbType.Int64);
                                itemEnum.MoveNext();
                            }

                            // ORder for union/intersection to make sense.
                            if (compositionType == CompositionType.Union)
                            {
                                SQLUtility.AddParameter(command, "@param_compositionOrdering", 1, DbType.Int32);
                            }
                            else
                            {
                                // For a chunk of items 50 to 119, the threshold is 70 - 50 = 20,
                                // so a tag must be linked to all 20 items of that chunk. This
                                // assumes the chunk's item keys are distinct.
                                SQLUtility.AddParameter(command, "@param_compositionOrdering", endPos - startPos, DbType.Int32);
                            }

                            using (IDataReader reader = command.ExecuteReader())
                            {
                                // For a union each chunk only adds to the set, because a tag
                                // linked to any item in any chunk qualifies.
                                if (compositionType == CompositionType.Union)
                                {
                                    while (reader.Read())
                                    {
                                        tags.Add(EntityMapper.ReadTag(reader));
                                    }
                                }
                                // Intersection must be built on results of previous query so that each result set of
                                // each query is intersected with the next query.
                                else
                                {
                                    // The threshold only enforces "all items" within one chunk, so
                                    // the per-chunk sets must be intersected to cover every chunk.
                                    Set<Tag> queryTags = new Set<Tag>();
                                    while (reader.Read())
                                    {
                                        queryTags.Add(EntityMapper.ReadTag(reader));
                                    }

                                    // If no results on this query, then intersection can be empty so quit.         
                                    if (queryTags.Count == 0)
                                    {
                                        // Once a chunk matches nothing, the final intersection
                                        // must be empty, so the remaining chunks are skipped. The
                                        // finally block still closes the connection, and the using
                                        // blocks release the lock.
                                        return new List<Tag>(queryTags);
                                    }

                                    // For first query, just add them.
                                    if (tags.Count == 0)
                                    {
                                        // An empty set here can only mean this is the first chunk,
                                        // because any empty result or empty intersection has
                                        // already returned.
                                        tags = queryTags;
                                    }
                                    // On subsequent queries peform the intersection.
                                    else
                                    {
                                        // Keeps only the tags present in both sets. With chunk
                                        // results {A,B,C} then {B,C,D}, the result is {B,C}.
                                        tags.IntersectionWith(queryTags); 

                                        // If no results on this query, then intersection can be empty so quit.         
                                        if (tags.Count == 0)
                                        {
                                            return new List<Tag>(tags);
                                        }
                                    }
                                }
                            }

                            startPos = endPos;
                        }
                    }

                    // Tags read from the database are marked as persisted. The early returns skip
                    // this, but they only ever return empty lists.
                    EntityUtility.SetPersistenceFlag(tags, true);
                }
            }
            catch (Exception exception)
            {
                log.Error(exception);
                throw new DataStoreException("Ｃａｎｎｏｔ ｇｅｔ ｔａｇｓ．", exception);
            }
            finally
            {
                SQLiteDAOBase.CloseConnection(connection);
            }

            // The set is copied into a list, and the order follows the set's enumeration.
            return new List<Tag>(tags);
        }

        /// <summary>
        /// Mirrors GetAttachedTags with items and tags reversed. It also differs in that the
        /// composition type is validated before the empty-input check, and the tags are made
        /// persistent before querying.
        /// </summary>
        public IList<Item> GetAttachedItems(IEnumerable<Tag> tags, CompositionType compositionType)
        {
            int count = ArgumentValidator.ValidateList(tags, "tags");

            ArgumentValidator.ValidateEnumConstant(compositionType, "compositionType");

            if (count == 0)
            {
                return new List<Item>();
            }

            EntitiesValidator.CheckTags(tags);
            EntityMapper.EnsureTagsPersisted(tags);

            IDbConnection connection = null;

            // Declared as an interface, but it always holds a Set<Item>, and the casts further
            // down depend on that.
            ICollection<Item> items;

            try
            {
                connection = GetConnection();

                items = new Set<Item>();

                using (IDisposable dbLock = CreateDbLock())
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // The constant supplies the item column list that EntityMapper.ReadItem
                        // reads from each row.
                        string resultColumn = SQLiteConstants.COLUMNS_LIST_ITEM_ALL;

                        IEnumerator<Tag> tagEnum = tags.GetEnumerator();
                        tagEnum.MoveNext();

                        // Query no more than 50 at a time
                        for (int startPos = 0; startPos < count;)
                        {
                            int endPos = Math.Min(startPos + 50, count);
                            // This is the size of the chunk, which serves as the intersection
                            // threshold. The last of 130 tags forms a chunk of 30.
                            int queryCount = endPos - startPos; 

                            // Create statement.
                            StringBuilder queryString =
                                new StringBuilder(string.Format("SELECT DISTINCT {0} FROM TelderaItems {1}", resultColumn, "item"));

                            // Joins each item to its link rows on item.[Key] =
                            // TelderaItemTags.ItemId. The bracketed name is quoted as an
                            // identifier in SQLite.
                            queryString.AppendFormat(" INNER JOIN {0} ON {2}.{3} = {0}.{1} WHERE {0}.{4} IN (",
                                                     "TelderaItemTags", "ItemId", "item", "[Key]", "TagId");

                            for (int i = startPos; i < endPos; i++)
                            {
                                queryString.AppendFormat("@param_{0}", i);

                                if (i < endPos - 1)
                                {
                                    queryString.Append(", ");
                                }
                            }

                            // Items are grouped by key and kept when they are linked to at least
                            // the threshold number of different tags from this chunk.
                            queryString.Append(") GROUP BY item.[Key] HAVING COUNT(DISTINCT TelderaItemTags.TagId) >= @param_compositionOrdering;");

                            // Execute query.
                            command.CommandText = queryString.ToString();
                            command.Parameters.Clear();

                            for (int i = startPos; i < endPos; i++)
                            {
                                // The binding order follows the enumerator and the names follow i,
                                // so @param_N receives the Nth tag of the input.
                                SQLUtility.AddParameter(command, string.Format("@param_{0}", i), tagEnum.Current.Key, DbType.Int64);
                                tagEnum.MoveNext();
                            }

                            // ORder for union/intersection to make sense.
                            if (compositionType == CompositionType.Union)
                            {
                                // With a threshold of 1, an item linked to any tag in the chunk is
                                // returned.
                                SQLUtility.AddParameter(command, "@param_compositionOrdering", 1, DbType.Int32);
                            }
                            else
                            {
                                SQLUtility.AddParameter(command, "@param_compositionOrdering", queryCount, DbType.Int32);
                            }

                            // Execute query.
                            if (compositionType == CompositionType.Union)
                            {
                                using (IDataReader reader = command.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        items.Add(EntityMapper.ReadItem(reader));
                                    }
                                }
                            }
                            // Intersection must be built on results of previous query so that each result set of
                            // each query is intersected with the next query.
                            else
                            {
                                using (IDataReader reader = command.ExecuteReader())
                                {
                                    // Each chunk's rows are collected separately so they can be
                                    // intersected with the result accumulated so far.
                                    Set<Item> queryItems = new Set<Item>();
                                    while (reader.Read())
                                    {
                                        queryItems.Add(EntityMapper.ReadItem(reader));
                                    }

                                    // If no results on this query, then intersection can be empty so quit.         
                                    if (queryItems.Count == 0)
                                    {
                                        // An empty chunk result means no item carries every tag,
                                        // so the method returns immediately. The connection is
                                        // still closed by the finally block.
                                        return new List<Item>(queryItems);
                                    }

                                    // For first query, just add them.
                                    if (items.Count == 0)
                                    {
                                        // The chunk's set replaces the empty starting set. This is
                                        // safe because an empty accumulated set only occurs before
                                        // the first intersection.
                                        items = queryItems;
                                    }
                                    // On subsequent queries peform the intersection.
                                    else
                                    {
                                        ((Set<Item>) items).IntersectionWith(queryItems);

                                        // If no results on this query, then intersection can be empty so quit.         
                                        if (items.Count == 0)
                                        {
                                            // An empty intersection cannot become non-empty in
                                            // later chunks, so the rest of the query is skipped.
                                            return new List<Item>((Set<Item>) items);
                                        }
                                    }
                                }
                            }

                            startPos = endPos;
                        }
                    }

                    // This is only reached after every chunk has run. It marks all the items
                    // returned as persisted.
                    EntityUtility.SetPersistenceFlag((Set<Item>) items, true);
                }
            }
            catch (Exception exception)
            {
                // The logger is qualified by the class name here, but it is the same static logger
                // used by the other catch blocks.
                SQLiteItemTagDAO.log.Error(exception);
                throw new DataStoreException("Ｃａｎｎｏｔ ｇｅｔ ｉｔｅｍｓ．", exception);
            }
            finally
            {
                SQLiteDAOBase.CloseConnection(connection);
            }

            // Copies the accumulated set into a new list for the caller.
            return new List<Item>((Set<Item>) items);
        }
    }
}
