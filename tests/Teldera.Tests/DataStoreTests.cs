/*
 * Tests the SQLite-backed data store from end to end: items, tags, links between items and tags,
 * user data, custom records, LockingManager's deferred events and nested transactions, and schema
 * upgrade and recovery. Each test opens stores through OpenStore on a folder unique to its
 * instance. Opening the same folder a second time checks that changes were written to disk.
 * NoteRecord and EventRecorder are minimal implementations of Record and IEventInvocator that
 * serve as test inputs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Teldera.DataStore;
using Teldera.DataStore.Locking;
using Teldera.DataStore.SQLite;
using Teldera.Entities;
using Teldera.Search;
using Xunit;
using SearchOption = Teldera.Search.SearchOption;

namespace Teldera.Tests
{
    /// <summary>
    /// The data store as the program creates it (SQLiteDataStoreManager on a data folder).
    /// </summary>
    public class DataStoreTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here, so Dispose checks that it exists; the locking test never
        /// opens a store.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaDataStoreTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Each call opens a new manager on the same folder, so a second call sees what the first
        /// one wrote.
        /// </summary>
        private DataStoreManager OpenStore()
        {
            return SQLiteDataStoreManager.CreateDataStoreManager(folder);
        }

        /// <summary>
        /// Uses a fixed Date so it can be compared exactly after the store is reopened; every item
        /// shares the same source and type.
        /// </summary>
        private static Item NewItem(string id, string description, string path)
        {
            return Item.CreateItem(id, "Files", ItemType.File, path, description, "me", new DateTime(2020, 1, 2, 3, 4, 5), "info");
        }

        [Fact]
        public void ItemsAreSavedFoundUpdatedDeletedAndKeptWhenReopened()
        {
            using (DataStoreManager store = OpenStore())
            {
                Item a = NewItem("a", "Bob's notes", "/x"), b = NewItem("b", "beta", "/x"), c = NewItem("c", "gamma", "/y");
                store.Item.CreateItems(new[] { a, b, c });
                // CreateItems marks the objects it is given as persisted.
                Assert.True(a.WasPersisted);

                // The quote is a bound value, not SQL.
                Assert.Equal("a", Assert.Single(store.Item.GetItems(new SimpleSearchQuery(ItemProperty.Name, ComparisonType.Equal, "Bob's notes"))).Id);
                // And requires both conditions. SQLite's LIKE ignores case for ASCII letters, so
                // "%ETA" matches only the description ending in "eta", and only b also lies in
                // "/x".
                ISearchQuery inX = new CompositeSearchQuery(CompositionType.And,
                    new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Equal, "/x"),
                    new SimpleSearchQuery(ItemProperty.Name, ComparisonType.Like, "%ETA"));
                Assert.Equal("b", Assert.Single(store.Item.GetItems(inX)).Id);
                // Sorting descending on the PrintName column with PageSize 2 returns only the
                // first page, c and then b, so a falls on the next page.
                SearchOption firstTwo = new SearchOption { SortBy = SimpleSearchQuery.GetColumnName(ItemProperty.PrintName), SortOrder = SearchOption.Order.Descending, PageSize = 2 };
                Assert.Equal(new[] { "c", "b" }, store.Item.GetItems(null, firstTwo).Select(item => item.Id));

                b.Description = "delta";
                store.Item.UpdateItem(b);
                store.Item.DeleteItem(c);
                // After c is deleted, two items remain, and this count must still hold after
                // reopening.
                Assert.Equal(2, store.Item.CountItems(null));
            }

            using (DataStoreManager store = OpenStore())
            {
                // An item is looked up by its source, type and id together.
                Item b = store.Item.GetItem("Files", ItemType.File, "b");
                Assert.Equal("delta", b.Description);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), b.Date);
                Assert.Equal(2, store.Item.CountItems(null));
            }
        }

        [Fact]
        public void TagsAreCreatedRenamedFilteredAndDeleted()
        {
            using (DataStoreManager store = OpenStore())
            {
                Tag red = new Tag("red");
                store.Tag.CreateTags(new[] { red, new Tag("blue") });
                // UpdateTag receives the stored tag and a renamed shallow copy of it, which
                // replaces the old one.
                Tag green = red.GetShallowCopy();
                green.Name = "green";
                store.Tag.UpdateTag(red, green);
                // The filter ignores case: "REE" matches "green" and not "blue", so the rename has
                // taken effect.
                Assert.Equal(new[] { "green" }, store.Tag.GetTagsByFilter(new StringFilter("REE", FilterType.Contains)).Select(tag => tag.Name));

                store.Tag.DeleteTag(green);
                Assert.False(store.Tag.ExistTag("green"));
            }

            using (DataStoreManager store = OpenStore())
            {
                Assert.Equal(new[] { "blue" }, store.Tag.GetAllTags().Select(tag => tag.Name));
            }
        }

        [Fact]
        public void ItemsAreTaggedAndUntagged()
        {
            using (DataStoreManager store = OpenStore())
            {
                Item a = NewItem("a", "alpha", "/x"), b = NewItem("b", "beta", "/x");
                store.Item.CreateItems(new[] { a, b });
                Tag red = new Tag("red"), blue = new Tag("blue");
                store.ItemTag.AttachItemsToTags(new[] { a, b }, new List<Tag> { red });
                store.ItemTag.AttachItemToTag(a, blue);

                Assert.True(store.ItemTag.IsItemAttached(blue, a));
                Assert.False(store.ItemTag.IsItemAttached(blue, b));
                // And returns the items attached to every given tag, so only a; Union returns
                // items attached to any of them, so both.
                Assert.Equal("a", Assert.Single(store.ItemTag.GetAttachedItems(new[] { red, blue }, CompositionType.And)).Id);
                Assert.Equal(2, store.ItemTag.GetAttachedItems(new[] { red, blue }, CompositionType.Union).Count);
                // With And, only the tags shared by every given item are returned, and red is the
                // only one.
                Assert.Equal("red", Assert.Single(store.ItemTag.GetAttachedTags(new[] { a, b }, CompositionType.And)).Name);

                store.ItemTag.DetachItemFromTag(a, red);
                Assert.Equal("blue", Assert.Single(store.ItemTag.GetAttachedTags(a)).Name);
            }
        }

        [Fact]
        public void UserDataAndRecordsAreStoredAndReadBack()
        {
            using (DataStoreManager store = OpenStore())
            {
                store.UserData.SetUserData("view", new Dictionary<string, object> { { "width", 300 } });
                // The dictionary comes back with its boxed int value 300.
                Assert.Equal(300, ((IDictionary<string, object>)store.UserData.GetUserData("view"))["width"]);
                Assert.True(store.UserData.DeleteUserData("view"));
                Assert.False(store.UserData.IsUserDataStored("view"));

                // CreateTable returns true when it creates the table and false when the table
                // already exists.
                Assert.True(store.Record.CreateTable<NoteRecord>(false));
                // Finding the table already there leaves the enclosing transaction intact.
                using (Transaction transaction = store.CreateTransaction())
                {
                    Assert.False(store.Record.CreateTable<NoteRecord>(false));
                    store.UserData.SetUserData("kept", "yes");
                    transaction.Commit();
                }
                Assert.Equal("yes", store.UserData.GetUserData("kept"));

                // first keeps its Key after CreateRecords, and that Key is used below to read it
                // back.
                NoteRecord first = new NoteRecord("n1", "account1");
                store.Record.CreateRecords(new[] { first, new NoteRecord("n2", "account1"), new NoteRecord("n3", "account2") });
                first.Name = "n1b";
                store.Record.UpdateRecord(first);
                Assert.Equal("n1b", store.Record.GetRecord<NoteRecord>(first.Key).Name);
                // Only the two records with account1 are returned; n3 has account2 and is left
                // out.
                Assert.Equal(2, store.Record.GetRecords<NoteRecord>(null, "account1").Count);

                // Deleting the account1 records leaves only n3.
                store.Record.DeleteRecords<NoteRecord>(null, "account1");
                Assert.Equal("n3", Assert.Single(store.Record.GetAllRecords<NoteRecord>()).Name);
            }
        }

        [Fact]
        public void LockingManagerDefersEventsAndRollsBackWhenAnInnerUnitIsNotCommitted()
        {
            LockingManager manager = new LockingManager();
            List<EventArgs> raised = new List<EventArgs>();
            EventRecorder recorder = new EventRecorder(raised);
            // Inside the events lock, InvokeEvent only queues the event; disposing the lock raises
            // it.
            using (manager.CreateEventsLock())
            {
                manager.InvokeEvent(recorder, EventArgs.Empty);
                Assert.Empty(raised);
            }
            Assert.Single(raised);

            // The outer transaction wraps two database locks. The first commits, but the second is
            // disposed without Commit, so the whole unit rolls back even though outer.Commit is
            // called: the insert is undone and TransactionRollbacked is raised.
            bool rolledBack = false;
            manager.TransactionRollbacked += (sender, e) => rolledBack = true;
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "create table t (x int)";
                    command.ExecuteNonQuery();
                    using (Transaction outer = manager.CreateTransaction())
                    {
                        using (DbTransactionLock committed = manager.CreateDbTransactionLock(connection))
                        {
                            // ApplyTransaction attaches the lock's database transaction to the
                            // command, so the insert runs inside it.
                            committed.ApplyTransaction(command);
                            command.CommandText = "insert into t values (1)";
                            command.ExecuteNonQuery();
                            committed.Commit();
                        }
                        using (manager.CreateDbTransactionLock(connection))
                        {
                        }
                        outer.Commit();
                    }
                    // Clears the command's reference to the finished transaction before it is
                    // reused.
                    command.Transaction = null;
                    command.CommandText = "select count(*) from t";
                    // SQLite returns count(*) as a 64-bit integer, hence 0L.
                    Assert.Equal(0L, command.ExecuteScalar());
                }
            }
            Assert.True(rolledBack);
        }

        [Fact]
        public void FreshDatabaseIsUpgradedAndDamagedOneRestoredFromBackup()
        {
            using (DataStoreManager store = OpenStore())
            {
                // The first open creates and upgrades the database; this value is written
                // afterwards, so a restored backup is not expected to contain it.
                store.UserData.SetUserData("after the backup", 1);
            }
            string database = Path.Combine(folder, SQLiteDataStoreManager.DATABASE_FILE_NAME);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + database))
            using (IDbCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "select count(*) from appliedschemaupgrade where isapplied = 'Y'";
                // A fresh database has four schema upgrades recorded as applied.
                Assert.Equal(4L, command.ExecuteScalar());
            }

            // Overwrites the database with 4096 bytes of 'x', which is not a valid SQLite file.
            // The next open must restore from the backup: the later value is gone and the store
            // still accepts new items.
            File.WriteAllText(database, new string('x', 4096));
            using (DataStoreManager store = OpenStore())
            {
                Assert.False(store.UserData.IsUserDataStored("after the backup"));
                store.Item.CreateItem(NewItem("a", "alpha", "/x"));
                Assert.Equal(1, store.Item.CountItems(null));
            }
        }

        /// <summary>
        /// The record serializes only Name and Account explicitly, and SearchableFields exposes
        /// both.
        /// </summary>
        [Serializable]
        public class NoteRecord : Teldera.Entities.Record
        {
            public string Name;
            public string Account;

            public NoteRecord(string name, string account)
            {
                Name = name;
                Account = account;
            }

            /// <summary>
            /// The base constructor runs first to restore the base fields; then this constructor
            /// reads its own fields under the same keys GetObjectData writes.
            /// </summary>
            protected NoteRecord(SerializationInfo info, StreamingContext context) : base(info, context)
            {
                Name = info.GetString("Name");
                Account = info.GetString("Account");
            }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Name", Name);
                info.AddValue("Account", Account);
            }

            public override string[] SearchableFields
            {
                // Returns a new array on each call, holding the current values.
                get { return new[] { Name, Account }; }
            }
        }

        /// <summary>
        /// Adds every invocation to the shared list, so a test can see exactly when LockingManager
        /// raises an event.
        /// </summary>
        private class EventRecorder : IEventInvocator
        {
            private readonly IList<EventArgs> m_Raised;

            public EventRecorder(IList<EventArgs> raised)
            {
                m_Raised = raised;
            }

            public void Invoke(EventArgs eventArgs)
            {
                m_Raised.Add(eventArgs);
            }
        }
    }
}
