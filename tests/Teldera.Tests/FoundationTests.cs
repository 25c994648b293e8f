/*
 * Unit tests for four basic pieces. The TextFileManipulator tool is run on a temporary file and
 * judged by the file's text afterwards. The observable collection and dictionary have their
 * CollectionChanged events recorded in order. Item and Tag are checked for copying and equality.
 * The remoting logging sink is called through an IPC channel client, and what it forwards is read
 * back from a log4net MemoryAppender. Each test builds its own objects; the sink test also sets
 * process-wide state (log4net configuration and the IPC channel) and releases the channel in a
 * finally block.
 */
namespace Teldera.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using log4net.Appender;
    using log4net.Config;
    using log4net.Core;
    using Teldera.Entities;
    using Teldera.IPC;
    using Teldera.Utility;
    using Xunit;
    using Manipulator = Teldera.TextFileManipulator.TextFileManipulator;

    public class TextFileManipulatorTests
    {
        /// <summary>
        /// Writes the content to a new temp file and passes its path as the first argument,
        /// followed by the switches. It then asserts Main's exit code and returns the file text.
        /// The expected code is 0 when the first switch starts with a dash and is not "-unknown",
        /// otherwise 1; for example "-replacePattern" expects 0 and "-unknown" expects 1. At least
        /// one switch is required, or switches[0] throws.
        /// </summary>
        private static string Run(string content, params string[] switches)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, content);
            var args = new List<string> { file };
            args.AddRange(switches);
            Assert.Equal(switches[0].StartsWith("-") && switches[0] != "-unknown" ? 0 : 1, Manipulator.Main(args.ToArray()));
            return File.ReadAllText(file);
        }

        [Fact]
        public void ReplacePatternReplacesEachPatternWithItsReplacement()
        {
            // Patterns and replacements are two comma-separated lists matched by position:
            // {EXT_id} pairs with MyExt and {EXT_version} with 1.0.
            Assert.Equal("id=MyExt v=1.0", Run("id={EXT_id} v={EXT_version}", "-replacePattern", "{EXT_id},{EXT_version}", "MyExt,1.0"));
        }

        [Fact]
        public void IncludeScriptPutsScriptLinesBeforeTheOverlayEnd()
        {
            string result = Run("<overlay>\n</overlay>\n", "-includeScript", "a.js,b.js");
            // Each script becomes a script element indented by four spaces, in list order, placed
            // before the closing overlay tag. Line endings are normalised to \n before comparing,
            // because the tool may write \r\n.
            Assert.Equal("<overlay>\n    <script type=\"application/x-javascript\" src=\"a.js\" />\n    <script type=\"application/x-javascript\" src=\"b.js\" />\n</overlay>\n", result.Replace("\r\n", "\n"));
        }

        [Fact]
        public void RemoveScriptDropsTheScriptLines()
        {
            string result = Run("<overlay>\n    <script type=\"application/x-javascript\" src=\"a.js\" />\n</overlay>\n", "-removeScript", "a.js");
            // Only the script line goes; the overlay lines around it stay as they were.
            Assert.Equal("<overlay>\n</overlay>\n", result.Replace("\r\n", "\n"));
        }

        [Fact]
        public void UnknownSwitchLeavesTheFileUnchanged()
        {
            // With an unrecognised switch, Main must return 1 (asserted in Run) and the content
            // must stay untouched.
            Assert.Equal("keep me", Run("keep me", "-unknown", "x"));
        }
    }

    public class ObservableCollectionTests
    {
        [Fact]
        public void CollectionRaisesAddedAndClearedWithTheItems()
        {
            var collection = new ObservableCollection<string>();
            var changes = new List<CollectionChangedEventArgs<string>>();
            // The whole event args are kept, so both the change type and the changed items of each
            // event can be checked in the order raised.
            collection.CollectionChanged += (sender, e) => changes.Add(e);
            collection.Add("a");
            collection.Clear();
            Assert.Equal(CollectionChangeType.ItemsAdded, changes[0].CollectionChangeType);
            Assert.Equal(new[] { "a" }, changes[0].ChangeItems);
            // Clear gives the second event, of type CollectionCleared; its items are not checked.
            Assert.Equal(CollectionChangeType.CollectionCleared, changes[1].CollectionChangeType);
        }

        [Fact]
        public void DictionaryRaisesAddedUpdatedAndRemoved()
        {
            var dictionary = new ObservableDictionary<string, int>();
            var changes = new List<CollectionChangeType>();
            dictionary.CollectionChanged += (sender, e) => changes.Add(e.CollectionChangeType);
            dictionary.Add("a", 1);
            // Assigning through the indexer to a key that already exists counts as an update, not
            // an add. So the three operations must give exactly three events, in this order.
            dictionary["a"] = 2;
            dictionary.Remove("a");
            Assert.Equal(new[] { CollectionChangeType.ItemsAdded, CollectionChangeType.ItemsUpdated, CollectionChangeType.ItemsRemoved }, changes.ToArray());
        }
    }

    public class EntityTests
    {
        [Fact]
        public void ItemDeepCopyKeepsEveryPropertyAndIdentity()
        {
            Item item = Item.CreateItem("1", "File", "/tmp/a.txt", "a.txt", "me", new DateTime(2020, 1, 2, 3, 4, 0, DateTimeKind.Utc), "info");
            Item copy = item.GetDeepCopy();
            // The copy is a distinct object that still compares equal and has equal properties. An
            // item with a different id (and timestamp) but the same path and name compares
            // unequal.
            Assert.NotSame(item, copy);
            Assert.Equal(item, copy);
            Assert.True(item.ArePropertiesEqual(copy));
            Assert.NotEqual(item, Item.CreateItem("2", "File", "/tmp/a.txt", "a.txt", "me", DateTime.UtcNow, "info"));
        }

        [Fact]
        public void TagsEqualByNameIgnoringCaseHashAlike()
        {
            var tag = new Tag("Work", true);
            var other = new Tag("work", false);
            // Equals and GetHashCode ignore the case of the name, so "Work" and "work" count as
            // one tag. ArePropertiesEqual is stricter and tells them apart, since they differ in
            // name case and in the second constructor argument.
            Assert.True(tag.Equals(other));
            Assert.Equal(tag.GetHashCode(), other.GetHashCode());
            Assert.True(tag.GetDeepCopy().ArePropertiesEqual(tag));
            Assert.False(other.ArePropertiesEqual(tag));
        }
    }

    public class RemotingLoggingSinkTests
    {
        [Fact]
        public void SinkRegisteredOnTheChannelPassesEventsToTheAppenders()
        {
            var memory = new MemoryAppender();
            // A MemoryAppender on this assembly's log4net repository lets the test read back
            // whatever the sink passes on to the appenders.
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(RemotingLoggingSinkTests).Assembly), memory);
            // The port name is unique for each run, so it cannot clash with another IPC channel of
            // the same name.
            string port = "teldera_test_" + Guid.NewGuid().ToString("N");
            RemotingCommunication.InitIPCChannel(port);
            var sink = new RemotingLoggingSink();
            try
            {
                RemotingCommunication.RegisterService(sink, "log");
                // The client is obtained through the channel by service name and port, so
                // LogEvents travels over IPC to the registered sink.
                RemotingLoggingSink client = RemotingCommunication.GetClient<RemotingLoggingSink>("log", port);
                client.LogEvents(new[] { new LoggingEvent(new LoggingEventData { LoggerName = "remote", Level = Level.Info, Message = "over ipc", TimeStampUtc = DateTime.UtcNow }) });
                // Delivery may finish after LogEvents returns. The test therefore polls up to 50
                // times at 100 ms, about 5 seconds, before the final assert.
                for (int i = 0; i < 50 && !Array.Exists(memory.GetEvents(), e => e.RenderedMessage == "over ipc"); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains(memory.GetEvents(), e => e.RenderedMessage == "over ipc");
            }
            finally
            {
                // The service is unregistered first, then the channel is disposed, so a later test
                // can open its own.
                RemotingCommunication.UnregisterService(sink);
                RemotingCommunication.Dispose();
            }
        }
    }
}
