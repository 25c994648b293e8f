/*
 * Reads and writes tags in the TelderaTags table over the shared SQLite connection. Writes run
 * through Execute, which puts all statements of one call in a single transaction and commits only
 * if they all succeed; reads run through Query under a plain lock. Only after a write returns are
 * the persistence flags set and an event passed to InvokeEvent, which may hold it until the
 * outermost lock is released and then calls Invoke to raise it. Every failure is logged and
 * rethrown as a DataStoreException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using log4net;
using Teldera.DataStore.Locking;
using Teldera.Entities;
using Teldera.Search;
using Teldera.SQLite;
using Teldera.Utility;
using Teldera.Utility.Entities;

namespace Teldera.DataStore.SQLite
{
    /// <summary>
    /// Data access for the TelderaTags table.
    /// </summary>
    public class SQLiteTagDAO : SQLiteDAOBase, ITagDAO
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SQLiteTagDAO));

        public SQLiteTagDAO(SQLiteConnectionManager connectionManager, LockingManager lockingManager)
            : base(connectionManager, lockingManager)
        {
        }

        /// <summary>
        /// Raised only from Invoke, after the write that caused them has been committed.
        /// </summary>
        public event EventHandler<TagsCreatedEventArgs> TagsCreated;
        public event EventHandler<TagsUpdatedEventArgs> TagsUpdated;
        public event EventHandler<TagsDeletedEventArgs> TagsDeleted;

        /// <summary>
        /// Inserts the tags and gives them their keys. An empty collection does nothing.
        /// </summary>
        public void CreateTags(IEnumerable<Tag> tags)
        {
            ArgumentValidator.ValidateNotNull(tags, "tags");
            // Copied once, so the enumerable is read a single time and the check, the inserts and
            // the event all see the same tags; CheckTags throws on a null tag.
            IList<Tag> created = new List<Tag>(tags);
            EntitiesValidator.CheckTags(created);
            if (created.Count == 0)
            {
                return;
            }

            Execute("Failed to create tags.", command =>
            {
                foreach (Tag tag in created)
                {
                    command.CommandText = "insert into TelderaTags (Name) values (?)";
                    SQLUtility.AddParameter(command, null, tag.Name, DbType.String);
                    command.ExecuteNonQuery();
                    // The key is read right after its own insert, on the same connection, so each
                    // tag gets the row id of its own insert.
                    tag.Key = SQLiteUtility.GetLastInsertId(command);
                }
            });
            // Reached only when Execute returned without throwing, so a failed call leaves the
            // flags as they were.
            EntityUtility.SetPersistenceFlag(created, true);
            InvokeEvent(new TagsCreatedEventArgs(created));
        }

        public IList<Tag> GetTags(IEnumerable<long> ids)
        {
            ArgumentValidator.ValidateNotNull(ids, "ids");
            List<Tag> tags = new List<Tag>();
            foreach (long id in ids)
            {
                // Runs one select per id, so results follow the order of the ids; an unknown id
                // adds nothing, and a repeated id adds the tag twice.
                tags.AddRange(Query("select Id, Name from TelderaTags where Id = ?", id, DbType.Int64));
            }
            return tags;
        }

        public IList<Tag> GetTagsByName(IEnumerable<string> names)
        {
            ArgumentValidator.ValidateNotNull(names, "names");
            List<Tag> tags = new List<Tag>();
            foreach (string name in names)
            {
                // Collate nocase finds "Work" for "work"; SQLite's NOCASE folds only ASCII
                // letters.
                tags.AddRange(Query("select Id, Name from TelderaTags where Name = ? collate nocase", name, DbType.String));
            }
            return tags;
        }

        public IList<Tag> GetTagsByFilter(StringFilter filter)
        {
            ArgumentValidator.ValidateNotNull(filter, "filter");
            // Loads every tag and filters in memory, so the work grows with the whole table; a
            // filter of "or" keeps "Work".
            return GetAllTags().Where(tag => filter.IsFilterSatisfied(tag.Name)).ToList();
        }

        public IList<Tag> GetAllTags()
        {
            // A null value means no parameter is bound, so the type argument goes unused.
            return Query("select Id, Name from TelderaTags", null, DbType.String);
        }

        /// <summary>
        /// Gives each old tag the name of the new tag at the same position; the new tag takes its key.
        /// </summary>
        public void UpdateTags(IEnumerable<Tag> oldTags, IEnumerable<Tag> newTags)
        {
            ArgumentValidator.ValidateNotNull(oldTags, "oldTags");
            ArgumentValidator.ValidateNotNull(newTags, "newTags");
            IList<Tag> olds = new List<Tag>(oldTags);
            IList<Tag> news = new List<Tag>(newTags);
            // Tags are paired by position: olds[0] with key 7 and news[0] named "b" rename row 7
            // to "b" and give news[0] the key 7.
            if (olds.Count != news.Count)
            {
                throw new ArgumentException("The old and new tags differ in number.", "newTags");
            }
            if (olds.Count == 0)
            {
                return;
            }

            Execute("Failed to update tags.", command =>
            {
                command.CommandText = "update TelderaTags set Name = ? where Id = ?";
                for (int i = 0; i < olds.Count; i++)
                {
                    // The command is reused for each pair, so the previous pair's values must be
                    // removed before the two placeholders are bound in order: name, then key.
                    command.Parameters.Clear();
                    SQLUtility.AddParameter(command, null, news[i].Name, DbType.String);
                    SQLUtility.AddParameter(command, null, olds[i].Key, DbType.Int64);
                    command.ExecuteNonQuery();
                    news[i].Key = olds[i].Key;
                }
            });
            // Only the new tags are marked stored; the old instances keep their flags and names.
            EntityUtility.SetPersistenceFlag(news, true);
            InvokeEvent(new TagsUpdatedEventArgs(olds, news));
        }

        public void DeleteTags(IEnumerable<Tag> tags)
        {
            ArgumentValidator.ValidateNotNull(tags, "tags");
            IList<Tag> deleted = new List<Tag>(tags);
            if (deleted.Count == 0)
            {
                return;
            }

            Execute("Failed to delete tags.", command =>
            {
                // A tag whose key matches no row deletes nothing and does not fail.
                command.CommandText = "delete from TelderaTags where Id = ?";
                foreach (Tag tag in deleted)
                {
                    command.Parameters.Clear();
                    SQLUtility.AddParameter(command, null, tag.Key, DbType.Int64);
                    command.ExecuteNonQuery();
                }
            });
            // The deleted instances are marked not stored, so EnsureTagsPersisted would reject
            // them afterwards.
            EntityUtility.SetPersistenceFlag(deleted, false);
            InvokeEvent(new TagsDeletedEventArgs(deleted));
        }

        public override void Invoke(EventArgs eventArgs)
        {
            // Dispatches on the runtime type of the arguments; an event with no handlers does
            // nothing, and any other type goes to the base method, which throws.
            if (eventArgs is TagsCreatedEventArgs)
            {
                TagsCreated?.Invoke(this, (TagsCreatedEventArgs)eventArgs);
            }
            else if (eventArgs is TagsUpdatedEventArgs)
            {
                TagsUpdated?.Invoke(this, (TagsUpdatedEventArgs)eventArgs);
            }
            else if (eventArgs is TagsDeletedEventArgs)
            {
                TagsDeleted?.Invoke(this, (TagsDeletedEventArgs)eventArgs);
            }
            else
            {
                base.Invoke(eventArgs);
            }
        }

        /// <summary>
        /// Runs statements in one transaction.
        /// </summary>
        private void Execute(string failure, Action<IDbCommand> statements)
        {
            try
            {
                IDbConnection connection = GetConnection();
                // The transaction lock encloses the command, so the command is disposed before
                // Commit, and Commit is skipped if a statement throws.
                using (DbTransactionLock transaction = CreateDbTransactionLock(connection))
                {
                    using (IDbCommand command = connection.CreateCommand())
                    {
                        // Binds the command to the transaction so its statements run inside it.
                        ApplyTransaction(transaction, command);
                        statements(command);
                    }
                    Commit(transaction);
                }
            }
            catch (Exception exception)
            {
                log.Error(failure, exception);
                // Any failure, including one from Commit, reaches callers as a DataStoreException
                // that carries the given message and the original exception.
                throw new DataStoreException(failure, exception);
            }
        }

        /// <summary>
        /// Reads the tags a select returns, with an optional parameter.
        /// </summary>
        private IList<Tag> Query(string sql, object value, DbType type)
        {
            try
            {
                IDbConnection connection = GetConnection();
                List<Tag> tags = new List<Tag>();
                // Reads take the plain lock and no transaction.
                using (CreateDbLock())
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (value != null)
                    {
                        SQLUtility.AddParameter(command, null, value, type);
                    }
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            tags.Add(EntityMapper.ReadTag(reader));
                        }
                    }
                }
                // These rows come from the store, so every tag read is marked stored.
                EntityUtility.SetPersistenceFlag(tags, true);
                return tags;
            }
            catch (Exception exception)
            {
                log.Error("Failed to get tags.", exception);
                throw new DataStoreException("Failed to get tags.", exception);
            }
        }
    }
}
