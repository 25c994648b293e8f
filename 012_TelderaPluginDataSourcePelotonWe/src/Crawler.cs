/*
 * Runs a background thread that reads attachment types, wells and attachments from a WellView
 * database and mirrors them into the data store as tags and as items whose source is "WellView",
 * waiting ten minutes between passes unless forced. Each pass rebuilds the attachment type
 * repository and creates or renames its tags, does the same for wells, then deletes and updates
 * attachment items, using the latest deletion and import dates kept in CrawlerData. The two
 * repositories and the CrawlerData are persisted as user data under keys built from the crawler's
 * name and reloaded when the thread starts. A configuration change stops the thread, keeps or
 * discards data depending on which connection settings differ, and starts a new thread. Init must
 * run once before ForceCrawl or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Utility;
using Item = Teldera.Entities.Item;
using ItemType = Teldera.Entities.ItemType;
using Tag = Teldera.Entities.Tag;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    /// Crawls the WellView database periodically and applies the crawled
    /// attachment types, wells and attachments to the search index.
    public class Crawler : IDisposable
    {
        /// <summary>
        /// Source value stamped on every item this crawler creates; the deletion, update and
        /// disposal steps select the crawler's items by it, so changing it would leave previously
        /// indexed items unmatched.
        /// </summary>
        public const string ITEM_SOURCE = "WellView";

        /// <summary>
        /// Logger for load, crawl and crash errors plus the debug timings and counts written during
        /// each pass.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Crawler));

        /// <summary>
        /// Name passed to the constructor; it is embedded in the three user-data keys, so crawlers
        /// with different names keep separate persisted state.
        /// </summary>
        private readonly string crawlerID;
        /// <summary>
        /// Gives access to user data, tags and items; every read and write of persisted or indexed
        /// data goes through it.
        /// </summary>
        private readonly DataStoreManager dataStoreManager;
        /// <summary>
        /// Supplies the current connection properties for each pass and raises
        /// ConfigurationChanged, which restarts the crawl thread.
        /// </summary>
        private readonly ConfigurationController configurationController;
        /// <summary>
        /// Stop flag shared by the crawl loop, DisposeThread and the database queries it is passed
        /// to; after each query the code discards the results when it is set.
        /// </summary>
        private readonly BooleanObject stop = new BooleanObject();

        /// <summary>
        /// Crawl thread; null before Init and after DisposeThread, and InitializeThread and
        /// DisposeThread each throw when it is in the other state.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// True during the initial load and each pass; it is changed only under crawlingMonitor so
        /// that ForceCrawl and DisposeThread interrupt the thread only while it sleeps or is about
        /// to sleep. An interrupt during a pass would throw ThreadInterruptedException at the next
        /// blocking wait and land in the "Crawling failed." handler.
        /// </summary>
        private volatile bool crawling;
        private readonly object crawlingMonitor = new object();

        /// <summary>
        /// These three fields are replaced whole by the crawl thread and the restart thread and
        /// read by other threads through the properties, hence volatile.
        /// </summary>
        private volatile AttachmentTypeRepository attachmentTypeRepository;
        private volatile WellRepository wellRepository;
        private volatile CrawlerData crawlerData = new CrawlerData();

        /// <summary>
        /// Backing delegates for the six events; the accessors below change them with
        /// compare-exchange loops rather than a lock.
        /// </summary>
        private EventHandler crawlInitialized;
        private EventHandler crawlStarted;
        private EventHandler crawlCompleted;
        private EventHandler wellRepositoryChanged;
        private EventHandler attachmentTypeRepositoryChanged;
        private EventHandler configurationInvalidated;

        /// Initializes a new instance of the Crawler class.
        public Crawler(string name, DataStoreManager dataStoreManager, ConfigurationController configurationController)
        {
            // The name must be non-empty because it is part of every persisted key.
            ArgumentValidator.ValidateNotNullAndEmpty(name, "name");
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
            ArgumentValidator.ValidateNotNull(configurationController, "configurationController");

            this.crawlerID = name;
            this.dataStoreManager = dataStoreManager;
            this.configurationController = configurationController;

            // Subscribed at construction, before Init, and removed again in Dispose.
            configurationController.ConfigurationChanged += configurationController_ConfigurationChanged;
        }

        /// <summary>
        /// Starts the crawl thread; a second call throws InvalidOperationException from
        /// InitializeThread.
        /// </summary>
        public void Init()
        {
            InitializeThread();
        }

        public event EventHandler CrawlInitialized
        {
            // Lock-free add: builds the combined delegate from the value read and publishes it
            // only if the field still holds that value; if another thread changed it meanwhile,
            // the loop retries with the fresh value so no handler is lost.
            add
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.crawlInitialized;
                    value2 = (EventHandler) Delegate.Combine(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.crawlInitialized, value2, comparand);
                } while (original != comparand);
            }

            // Same loop with Delegate.Remove, which yields null once the last handler is removed;
            // the raise methods check for null.
            remove
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.crawlInitialized;
                    value2 = (EventHandler) Delegate.Remove(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.crawlInitialized, value2, comparand);
                } while (original != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange add and remove pattern as CrawlInitialized, for the event raised
        /// at the start of each pass.
        /// </summary>
        public event EventHandler CrawlStarted
        {
            add
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.crawlStarted;
                    value2 = (EventHandler) Delegate.Combine(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.crawlStarted, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.crawlStarted;
                    value2 = (EventHandler) Delegate.Remove(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.crawlStarted, value2, comparand);
                } while (original != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, for the event raised in the finally block of each pass,
        /// whether it succeeded or not.
        /// </summary>
        public event EventHandler CrawlCompleted
        {
            add
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.crawlCompleted;
                    value2 = (EventHandler) Delegate.Combine(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.crawlCompleted, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.crawlCompleted;
                    value2 = (EventHandler) Delegate.Remove(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.crawlCompleted, value2, comparand);
                } while (original != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, for the event raised whenever SetWellRepository replaces
        /// the well repository, including with null.
        /// </summary>
        public event EventHandler WellRepositoryChanged
        {
            add
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.wellRepositoryChanged;
                    value2 = (EventHandler) Delegate.Combine(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.wellRepositoryChanged, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.wellRepositoryChanged;
                    value2 = (EventHandler) Delegate.Remove(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.wellRepositoryChanged, value2, comparand);
                } while (original != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, for the event raised whenever SetAttachmentTypeRepository
        /// replaces the type repository, including with null.
        /// </summary>
        public event EventHandler AttachmentTypeRepositoryChanged
        {
            add
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.attachmentTypeRepositoryChanged;
                    value2 = (EventHandler) Delegate.Combine(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.attachmentTypeRepositoryChanged, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.attachmentTypeRepositoryChanged;
                    value2 = (EventHandler) Delegate.Remove(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.attachmentTypeRepositoryChanged, value2, comparand);
                } while (original != comparand);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, for the event raised when the user agrees to reconfigure
        /// after a rejected login; its handlers run before the login is checked again.
        /// </summary>
        public event EventHandler ConfigurationInvalidated
        {
            add
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.configurationInvalidated;
                    value2 = (EventHandler) Delegate.Combine(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.configurationInvalidated, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                EventHandler original, value2, comparand;
                do
                {
                    original = this.configurationInvalidated;
                    value2 = (EventHandler) Delegate.Remove(original, value);
                    comparand = original;
                    original = Interlocked.CompareExchange(ref this.configurationInvalidated, value2, comparand);
                } while (original != comparand);
            }
        }

        /// Gets the just crawled or previously crawled attachment type
        /// repository.
        public AttachmentTypeRepository AttachmentTypeRepository
        {
            get
            {
                // Null until a stored repository is loaded or the first type crawl finishes, and
                // again after the data is disposed.
                return attachmentTypeRepository;
            }
        }

        /// Sets and persists the just crawled or previously crawled attachment
        /// type repository.
        private void SetAttachmentTypeRepository(AttachmentTypeRepository attachmentTypeRepository)
        {
            // Field first, then persistence, then the event, so handlers reading the property see
            // the new value; null is passed straight through to SetUserData.
            this.attachmentTypeRepository = attachmentTypeRepository;
            dataStoreManager.UserData.SetUserData(AttachmentTypeRepositoryKey, this.attachmentTypeRepository);
            OnAttachmentTypeRepositoryChanged(EventArgs.Empty);
        }

        /// Gets the just crawled or previously crawled well repository.
        public WellRepository WellRepository
        {
            get
            {
                // Null until a stored repository is loaded or the first well crawl finishes, and
                // again after the data is disposed.
                return wellRepository;
            }
        }

        /// Sets and persists the just crawled or previously crawled well
        /// repository.
        private void SetWellRepository(WellRepository wellRepository)
        {
            // Same order as SetAttachmentTypeRepository: field, persistence, event.
            this.wellRepository = wellRepository;
            dataStoreManager.UserData.SetUserData(WellRepositoryKey, this.wellRepository);
            OnWellRepositoryChanged(EventArgs.Empty);
        }

        /// Gets the crawler data.
        public CrawlerData CrawlerData
        {
            get
            {
                // Replaced whole on load, on a failed load and on configuration changes, so
                // callers holding an earlier reference may see an object that is no longer
                // persisted.
                return crawlerData;
            }
        }

        private string AttachmentTypeRepositoryKey
        {
            get
            {
                // For a crawler named "Main" this yields
                // "Teldera.Plugin.DataSource.PelotonWellView.Crawler(Main).AttachmentTypeRepository";
                // changing the format would make data persisted under the old key unreachable.
                return string.Format("Teldera.Plugin.DataSource.PelotonWellView.Crawler({0}).AttachmentTypeRepository", crawlerID);
            }
        }

        private string WellRepositoryKey
        {
            get
            {
                // Same scheme as AttachmentTypeRepositoryKey, with a "WellRepository" suffix.
                return string.Format("Teldera.Plugin.DataSource.PelotonWellView.Crawler({0}).WellRepository", crawlerID);
            }
        }

        private string CrawlerDataKey
        {
            get
            {
                // Same scheme, with a "CrawlerData" suffix; written after every pass and on every
                // configuration change.
                return string.Format("Teldera.Plugin.DataSource.PelotonWellView.Crawler({0}).CrawlerData", crawlerID);
            }
        }

        /// Causes the crawl thread to interrupt the sleep between crawls, if any,
        /// or prevents the sleep between crawls from happening if no crawl is
        /// currently in progress.
        public void ForceCrawl()
        {
            // Holding the lock makes the check and the interrupt atomic against the crawl thread
            // setting crawling at the start of a pass. While a pass runs the request is ignored,
            // and the next pass follows the normal sleep.
            lock (crawlingMonitor)
            {
                if (!crawling)
                {
                    thread.Interrupt();
                }
            }
        }

        /// <summary>
        /// Indexes a single attachment right away, outside the crawl cycle, using the same mapping
        /// as the crawler; a later pass that returns the same ID updates it.
        /// </summary>
        public void AddAttachment(Attachment attachment)
        {
            dataStoreManager.Item.CreateItem(CreateItemFromAttachment(attachment));
        }

        /// Raises the CrawlInitialized event.
        protected virtual void OnCrawlInitialized(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            // Handlers run synchronously on the calling thread, which is the crawl thread for the
            // crawl events, so a slow handler delays the pass.
            if (crawlInitialized != null)
            {
                crawlInitialized(this, e);
            }
        }

        /// Raises the CrawlStarted event.
        protected virtual void OnCrawlStarted(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (crawlStarted != null)
            {
                crawlStarted(this, e);
            }
        }

        /// Raises the CrawlCompleted event.
        protected virtual void OnCrawlCompleted(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (crawlCompleted != null)
            {
                crawlCompleted(this, e);
            }
        }

        /// Raises the WellRepositoryChanged event.
        protected virtual void OnWellRepositoryChanged(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (wellRepositoryChanged != null)
            {
                wellRepositoryChanged(this, e);
            }
        }

        /// Raises the AttachmentTypeRepositoryChanged event.
        protected virtual void OnAttachmentTypeRepositoryChanged(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (attachmentTypeRepositoryChanged != null)
            {
                attachmentTypeRepositoryChanged(this, e);
            }
        }

        /// Raises the ConfigurationInvalidated event.
        protected virtual void OnConfigurationInvalidated(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (configurationInvalidated != null)
            {
                configurationInvalidated(this, e);
            }
        }

        /// Initializes and starts the crawl thread.
        private void InitializeThread()
        {
            // Guards against a second crawl thread; DisposeThread sets the field back to null so a
            // restart can call this again.
            if (thread != null)
            {
                throw new InvalidOperationException("The thread is already initialized.");
            }

            thread = new Thread(delegate()
                {
                    try
                    {
                        // Marks the thread busy during the initial load so ForceCrawl does not
                        // interrupt it; the flag stays set into the first pass.
                        lock (crawlingMonitor)
                        {
                            crawling = true;
                        }

                        // load data

                        try
                        {
                            // Each stored object is loaded only if its key exists; a missing key
                            // leaves the field at its current value, which is null for the
                            // repositories and a fresh CrawlerData otherwise.
                            if (dataStoreManager.UserData.IsUserDataStored(AttachmentTypeRepositoryKey))
                            {
                                SetAttachmentTypeRepository((AttachmentTypeRepository) dataStoreManager.UserData.GetUserData(AttachmentTypeRepositoryKey));
                            }

                            if (dataStoreManager.UserData.IsUserDataStored(WellRepositoryKey))
                            {
                                SetWellRepository((WellRepository) dataStoreManager.UserData.GetUserData(WellRepositoryKey));
                            }

                            if (dataStoreManager.UserData.IsUserDataStored(CrawlerDataKey))
                            {
                                crawlerData = (CrawlerData) dataStoreManager.UserData.GetUserData(CrawlerDataKey);
                            }
                        }
                        catch (Exception e)
                        {
                            // On any load failure all three values are reset together, so no
                            // partly loaded mix is kept; the two setters also persist null and
                            // raise their change events.
                            log.Error("Failed to load the crawler data.", e);
                            SetAttachmentTypeRepository(null);
                            SetWellRepository(null);
                            crawlerData = new CrawlerData();
                        }

                        // Raised after the load step whether or not it succeeded, and before the
                        // first pass.
                        OnCrawlInitialized(EventArgs.Empty);

                        while (!stop.Value)
                        {
                            // Start of the pass, used for the cumulative elapsed times logged
                            // after each step.
                            DateTime startTime = DateTime.Now;

                            lock (crawlingMonitor)
                            {
                                crawling = true;
                            }

                            try
                            {
                                try
                                {
                                    OnCrawlStarted(EventArgs.Empty);

                                    // With a missing or invalid configuration the pass does no
                                    // crawling, but the finally block still raises CrawlCompleted
                                    // and saves the crawler data, and the thread then sleeps.
                                    if (configurationController.ConfigurationProperties != null && configurationController.ConfigurationProperties.IsValid())
                                    {
                                        // Only an InvalidLogin result skips the crawl; any other
                                        // result lets the pass go ahead, and errors from the
                                        // queries are caught below.
                                        bool crawlFiles = WellViewDatabaseUtility.CheckConnection(configurationController.ConfigurationProperties.ConnectionParameters) != CheckConnectionResult.InvalidLogin;

                                        if (!crawlFiles)
                                        {
                                            // The modal box is shown on the crawl thread, which is
                                            // why the thread is STA, and the pass waits until the
                                            // user answers.
                                            if (DialogResult.OK == MessageBox.Show("The password has changed. Do you want to crawl and additionally configure the WellView plug-in?", "WellView plug-in", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning))
                                            {
                                                // Handlers run synchronously and may supply new
                                                // settings, so the login is checked again against
                                                // the current properties: still rejected clears the
                                                // configuration, otherwise the crawl goes ahead.
                                                OnConfigurationInvalidated(EventArgs.Empty);

                                                if (WellViewDatabaseUtility.CheckConnection(configurationController.ConfigurationProperties.ConnectionParameters) == CheckConnectionResult.InvalidLogin)
                                                {
                                                    configurationController.ClearConfigurationProperties();
                                                }
                                                else
                                                {
                                                    crawlFiles = true;
                                                }
                                            }
                                            else
                                            {
                                                // Declining clears the configuration, so later
                                                // passes skip crawling until a new one is set.
                                                configurationController.ClearConfigurationProperties();
                                            }
                                        }

                                        if (crawlFiles)
                                        {
                                            // Wells must be crawled before files, because the
                                            // deletion step drops items whose well ID is not in
                                            // the new well repository.
                                            ScheduleTaskCrawlTypes();
                                            log.DebugFormat("Schedule Task Update Attachment Types Elapsed: {0}", DateTime.Now - startTime);

                                            ScheduleTaskCrawlWells();
                                            log.DebugFormat("Schedule Task Update Wells Elapsed: {0}", DateTime.Now - startTime);

                                            ScheduleTaskUpdateFiles();
                                            log.DebugFormat("Schedule Task Update Files Elapsed: {0}", DateTime.Now - startTime);

                                            // A stop during the pass leaves the previous error and
                                            // success values in place.
                                            if (!stop.Value)
                                            {
                                                crawlerData.LastCrawlError = null;
                                                crawlerData.CrawlSuccessful = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Only a fixed message is kept in the crawler data; the
                                    // exception details go to the log.
                                    log.Error("Crawling failed.", e);

                                    crawlerData.LastCrawlError = "Crawling failed.";
                                }
                            }
                            finally
                            {
                                // Cleared before CrawlCompleted is raised, so a handler calling
                                // ForceCrawl from the crawl thread interrupts it and the coming
                                // sleep is skipped.
                                lock (crawlingMonitor)
                                {
                                    crawling = false;
                                }

                                OnCrawlCompleted(EventArgs.Empty);

                                // The crawler data, including any dates advanced during the pass,
                                // is persisted after every pass, successful or not.
                                dataStoreManager.UserData.SetUserData(CrawlerDataKey, crawlerData);
                            }

                            log.DebugFormat("Crawl Elapsed: {0}", DateTime.Now - startTime);

                            // When stopping, the sleep is skipped and the loop ends.
                            if (!stop.Value)
                            {
                                // ThreadInterruptedException from ForceCrawl or DisposeThread ends
                                // the sleep early; the loop then checks stop and either runs a
                                // pass or exits.
                                try
                                {
                                    Thread.Sleep(600000); // 10 minutes
                                }
                                catch (ThreadInterruptedException)
                                {
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Anything escaping the loop, such as an exception from an event handler
                        // or from saving the crawler data, ends the thread; no crawling happens
                        // until a configuration change starts a new thread.
                        log.Error("Crawling process has crashed.", e);
                    }
                });
            // STA apartment for the Windows Forms message box shown on this thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// Stops the crawl thread and releases the resources used by it.
        private void DisposeThread()
        {
            // Throws when called before Init or twice in a row.
            if (thread == null)
            {
                throw new InvalidOperationException("The thread has not been initialized.");
            }

            // Under the lock the flag is set before the check, so a pass that is starting sees
            // stop and exits, and only a sleeping thread is interrupted. A running pass sees the
            // flag at its next check or through the queries it was passed to.
            lock (crawlingMonitor)
            {
                stop.Value = true;

                if (!crawling)
                {
                    thread.Interrupt();
                }
            }

            // Blocks until the thread ends, which can include waiting for a running pass or an
            // open message box; the flag is reset afterwards so the next InitializeThread starts
            // with it clear.
            thread.Join();
            thread = null;
            stop.Value = false;
        }

        /// Reacts to the plug-in configuration changing by restarting the
        /// crawler.
        private void configurationController_ConfigurationChanged(object sender, ConfigurationChangedEventArgs args)
        {
            // The restart runs on its own thread so the thread raising ConfigurationChanged is not
            // blocked by the Join in DisposeThread.
            new Thread(new ThreadStart(delegate()
                {
                    DisposeThread();

                    // No old or no new configuration, or a different connection string or type:
                    // all tags, items and dates are dropped. Only a different user name: dates
                    // reset so the next pass reads everything again, but tags and items stay.
                    // Otherwise everything is kept.
                    if (args.OldConfiguration != null && configurationController.ConfigurationProperties != null)
                    {
                        if (args.OldConfiguration.ConnectionParameters.ConnectionString != configurationController.ConfigurationProperties.ConnectionParameters.ConnectionString ||
                            args.OldConfiguration.ConnectionParameters.ConnectionType != configurationController.ConfigurationProperties.ConnectionParameters.ConnectionType)
                        {
                            DisposeData();
                            crawlerData = new CrawlerData();
                        }
                        else if (args.OldConfiguration.ConnectionParameters.Username != configurationController.ConfigurationProperties.ConnectionParameters.Username)
                        {
                            crawlerData = new CrawlerData();
                        }
                    }
                    else
                    {
                        DisposeData();
                        crawlerData = new CrawlerData();
                    }

                    // Saved before the restart so the new thread's load step reads the reset or
                    // kept value rather than an older one.
                    dataStoreManager.UserData.SetUserData(CrawlerDataKey, crawlerData);

                    // Starts a fresh crawl thread, which reloads the persisted data and runs a
                    // pass at once.
                    InitializeThread();
                })).Start();
        }

        /// <summary>
        /// Builds a new well repository and, for each well, compares the tag name the old
        /// repository gave it with the one the new repository assigns, then creates or renames tags
        /// to match.
        /// </summary>
        private void ScheduleTaskCrawlWells()
        {
            WellRepository wellRepository = new WellRepository();
            IList<Well> wells = WellViewDatabaseUtility.GetAllWells(configurationController.ConfigurationProperties.ConnectionParameters, stop);

            // When stopped, the fetched wells are discarded and the old repository and tags are
            // left untouched.
            if (!stop.Value)
            {
                IList<Tag> deleteTags = new List<Tag>();
                IList<Tag> updateTags = new List<Tag>();
                IList<Tag> newTags = new List<Tag>();
                foreach (Well well in wells)
                {
                    // remember the original name of the tag
                    string originalTagName = this.wellRepository == null ? null : this.wellRepository.GetTagNameByWellID(well.ID);

                    // add the well to the new repository and get its tag name
                    string currentTagName = wellRepository.AddWell(well);

                    // No old name means the well is new and gets a tag; an old name whose tag no
                    // longer exists also gets a new tag; a changed name is a rename; an unchanged
                    // name needs nothing.
                    if (originalTagName == null)
                    {
                        newTags.Add(new Tag(currentTagName));
                    }
                    else
                    {
                        Tag originalTag = dataStoreManager.Tag.GetTagByName(originalTagName);

                        if (originalTag == null)
                        {
                            newTags.Add(new Tag(currentTagName));
                        }
                        else if (originalTagName != currentTagName)
                        {
                            // The shallow copy keeps the tag's other properties; old and renamed
                            // tags are added at the same position in the two lists that UpdateTags
                            // receives.
                            Tag updatedTag = originalTag.GetShallowCopy();
                            updatedTag.Name = currentTagName;

                            deleteTags.Add(originalTag);
                            updateTags.Add(updatedTag);
                        }
                    }
                }

                // Tags are created and renamed before the new repository is published, so the
                // repository never names tags that have not been written yet.
                dataStoreManager.Tag.CreateTags(newTags);
                dataStoreManager.Tag.UpdateTags(deleteTags, updateTags);

                SetWellRepository(wellRepository);
            }
        }

        private void ScheduleTaskCrawlTypes()
        {
            // Rebuilt from scratch each pass; the old repository in the field is consulted only to
            // find previous tag names.
            AttachmentTypeRepository attachmentTypeRepository = new AttachmentTypeRepository();

            IList<KeyValuePair<string, string>> libraryFields = WellViewDatabaseUtility.GetAttachmentTypeFields(configurationController.ConfigurationProperties.ConnectionParameters, configurationController.ConfigurationProperties.UdlProfile);
            // The fields replace the new repository's list only when the query returns some;
            // otherwise its own default list stays, and that list, not libraryFields, feeds
            // rootAttachmentTypeFields below.
            if (libraryFields.Count > 0)
            {
                attachmentTypeRepository.LibraryFields = libraryFields;
            }

            IList<string> rootAttachmentTypeFields = new List<string>(libraryFields.Count);
            foreach (KeyValuePair<string, string> fieldInfo in attachmentTypeRepository.LibraryFields)
            {
                rootAttachmentTypeFields.Add(fieldInfo.Key);
            }

            IList<AttachmentType> types = null;
            // Unlike the well and file steps, this step takes no stop flag and always runs to
            // completion.
            types = WellViewDatabaseUtility.GetAllAttachmentTypes(configurationController.ConfigurationProperties.ConnectionParameters, rootAttachmentTypeFields);

            IList<Tag> deleteTags = new List<Tag>();
            IList<Tag> newTags = new List<Tag>();
            IList<Tag> updateTags = new List<Tag>();
            foreach (AttachmentType type in types)
            {
                // remember the original name of the tag
                string originalTagName = this.attachmentTypeRepository == null ? null : this.attachmentTypeRepository.GetTagNameByTypeID(type.Id);

                // add the type to the new repository and get its tag name
                string currentTagName = attachmentTypeRepository.AddType(type);

                if (originalTagName == null)
                {
                    // This attachment type wasn't in the old repository, so create a
                    // new tag for it.
                    newTags.Add(new Tag(currentTagName));
                }
                else
                {
                    // Retrieve the existing tag with the original name.
                    Tag originalTag = dataStoreManager.Tag.GetTagByName(originalTagName);

                    if (originalTag == null)
                    {
                        // The existing tag was misplaced, so create a new one.
                        newTags.Add(new Tag(currentTagName));
                    }
                    else
                    {
                        if (originalTagName != currentTagName)
                        {
                            // rename the existing tag

                            Tag updatedTag = originalTag.GetShallowCopy();
                            updatedTag.Name = currentTagName;

                            // Paired by position with updateTags, matching the rename handling in
                            // the well crawl.
                            deleteTags.Add(originalTag);
                            updateTags.Add(updatedTag);
                        }
                    }
                }
            }

            // New tags are created first, then renames applied, before the new repository replaces
            // the old one.
            dataStoreManager.Tag.CreateTags(newTags);
            dataStoreManager.Tag.UpdateTags(deleteTags, updateTags);

            SetAttachmentTypeRepository(attachmentTypeRepository);
        }

        /// Applies recently deleted and modified attachments
        /// to the search index.
        private void ScheduleTaskUpdateFiles()
        {
            // Deletions come first, so the update step's list of existing items no longer holds
            // deleted ones.
            ScheduleTaskDeleteFiles();
            ScheduleTaskUpdateFiles1();
        }

        /// Applies recently deleted attachments to the search index.
        /// If and only if all recently deleted attachments are applied,
        /// updates the dates used for WellView.
        private void ScheduleTaskDeleteFiles()
        {
            // modTime is filled by the query; it is the value stored as the new deletion date.
            DateTime? modTime = null;
            DateTime? lastDelTime = crawlerData.LastDeletedAttachmentDateTime;
            if (lastDelTime != null)
            {
                // The lower bound is moved back one day so deletions near the previous boundary
                // are seen again; deleting an ID that is already gone finds no matching item.
                // Example: a stored 12:00 queries from 12:00 the day before.
                lastDelTime = lastDelTime.Value.AddDays(-1);
            }

            IList<string> deleteIds = null;
            deleteIds = WellViewDatabaseUtility.GetDeletedAttachments(configurationController.ConfigurationProperties.ConnectionParameters, lastDelTime, out modTime, stop);

            if (!stop.Value)
            {
                IList<Item> filesToDelete = new List<Item>();
                // Every item of this source is checked, not only the ones tied to reported
                // deletions.
                IList<Item> items = dataStoreManager.Item.GetItems(ITEM_SOURCE, null, null);
                foreach (Item item in items)
                {
                    bool delete = false;
                    if (deleteIds.Contains(item.Id))
                    {
                        delete = true;
                    }
                    else
                    {
                        // Items are also removed when they have no path or their path, which holds
                        // the well ID, is not in the just-built well repository; this is why wells
                        // are crawled earlier in the pass.
                        delete = string.IsNullOrEmpty(item.Path) || (wellRepository.GetTagNameByWellID(item.Path) == null);
                    }

                    if (delete)
                    {
                        filesToDelete.Add(item);
                    }
                }

                log.DebugFormat("Deleting {1} items for {0} deleted attachments...", deleteIds.Count, filesToDelete.Count);
                dataStoreManager.Item.DeleteItems(filesToDelete);

                // remember the latest deletion date
                if (modTime != null)
                {
                    // The stored date only moves forward, and only after the deletions were
                    // applied; a stopped pass leaves it unchanged so the same range is queried
                    // again.
                    if (crawlerData.LastDeletedAttachmentDateTime == null || modTime > crawlerData.LastDeletedAttachmentDateTime)
                    {
                        crawlerData.LastDeletedAttachmentDateTime = modTime;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the fetched attachments keyed by ID; the crawl loop reaches this through
        /// ScheduleTaskUpdateFiles, which ignores the result.
        /// </summary>
        private IDictionary<string, Attachment> ScheduleTaskUpdateFiles1()
        {
            DateTime? modTime = null;
            DateTime? lastModTime = crawlerData.LastImportedAttachmentDateTime;
            if (lastModTime != null)
            {
                // Same one-day overlap as the deletion step, so attachments changed near the last
                // import date are fetched again and simply updated.
                lastModTime = lastModTime.Value.AddDays(-1);
            }

            IList<Attachment> attachments = null;
            IDictionary<string, Attachment> indexedAttachments = new Dictionary<string, Attachment>();
            attachments = WellViewDatabaseUtility.GetAttachments(configurationController.ConfigurationProperties.ConnectionParameters, lastModTime, out modTime, stop);

            if (!stop.Value)
            {
                // index the attachments

                foreach (Attachment attachment in attachments)
                {
                    // Keyed by ID, so when the query returns an ID twice the later attachment
                    // wins.
                    indexedAttachments[attachment.ID] = attachment;
                }

                // groom the crawled attachments

                IList<Item> items = dataStoreManager.Item.GetItems(ITEM_SOURCE, null, null);
                IList<Item> outmodedItems = new List<Item>();
                IList<Item> unmodifiedItems = new List<Item>();
                foreach (Item item in items)
                {
                    // An existing item whose ID was fetched again is replaced by an item built
                    // from the latest attachment; outmodedItems and unmodifiedItems stay paired by
                    // position for UpdateItems.
                    if (indexedAttachments.ContainsKey(item.Id))
                    {
                        outmodedItems.Add(item);
                        unmodifiedItems.Add(CreateItemFromAttachment(indexedAttachments[item.Id]));
                    }
                }

                // Used as a set of the IDs already in the index; the values are always null, and
                // duplicate item IDs are logged and counted once.
                IDictionary<string, object> outmodedItemsByFileID = new Dictionary<string, object>();
                {
                    foreach (Item item in outmodedItems)
                    {
                        if (outmodedItemsByFileID.ContainsKey(item.Id))
                        {
                            log.DebugFormat("There are multiple items with the same key: {0}.", item.Id);
                            continue;
                        }

                        outmodedItemsByFileID[item.Id] = null;
                    }
                }

                IList<Item> newItems = new List<Item>();
                foreach (Attachment attachment in attachments)
                {
                    Item newItem = CreateItemFromAttachment(attachment);

                    // Attachments with no existing item are created; those with one were handled
                    // by the update lists above.
                    if (!outmodedItemsByFileID.ContainsKey(attachment.ID))
                    {
                        newItems.Add(newItem);
                    }
                }

                log.DebugFormat("Updating {0} attachments... ({1} previously crawled, {2} index match, {3} index no match)", attachments.Count, indexedAttachments.Count, outmodedItems.Count, outmodedItemsByFileID.Count);

                // update the files in the search index
                log.DebugFormat("Update {0} outmoded and Create {1} updated Items in the search index...", unmodifiedItems.Count, newItems.Count);
                // Updates are applied before creation, then the import date is advanced.
                dataStoreManager.Item.UpdateItems(outmodedItems, unmodifiedItems);
                dataStoreManager.Item.CreateItems(newItems);

                // remember the latest attachment date
                if (modTime != null)
                {
                    // Like the deletion date, this only moves forward and is skipped when
                    // stopping, so an interrupted import is retried from the old date.
                    if (crawlerData.LastImportedAttachmentDateTime == null || modTime > crawlerData.LastImportedAttachmentDateTime)
                    {
                        crawlerData.LastImportedAttachmentDateTime = modTime;
                    }
                }

                log.Debug("Completed crawling.");
            }

            return indexedAttachments;
        }

        // Clears all WellView data from the search index.
        private void DisposeData()
        {
            // Tags for wells and types are deleted through their repositories, which are then set
            // to null, and every item of this source is removed.
            DisposeWells();
            DisposeAttachmentTypes();
            DisposeFiles();
        }
        // Deletes the attachment type tags and clears the attachment type repository.
        private void DisposeAttachmentTypes()
        {
            if (attachmentTypeRepository != null)
            {
                // Only tags named by the current repository are deleted; with no repository
                // nothing is removed.
                IList<Tag> tagsToDelete = dataStoreManager.Tag.GetTagsByName(attachmentTypeRepository.GetAllTagNames());
                dataStoreManager.Tag.DeleteTags(tagsToDelete);
                SetAttachmentTypeRepository(null);
            }
        }

        // Deletes the well tags and clears the well repository.
        private void DisposeWells()
        {
            if (wellRepository != null)
            {
                // Same as DisposeAttachmentTypes, using the well repository's tag names.
                IList<Tag> tagsToDelete = dataStoreManager.Tag.GetTagsByName(wellRepository.GetAllTagNames());
                dataStoreManager.Tag.DeleteTags(tagsToDelete);
                SetWellRepository(null);
            }
        }

        // Deletes all WellView items from the search index.
        private void DisposeFiles()
        {
            // Selects items by ITEM_SOURCE, so anything this crawler or AddAttachment created is
            // removed.
            dataStoreManager.Item.DeleteItems(dataStoreManager.Item.GetItems(ITEM_SOURCE, null, null));
        }

        private Item CreateItemFromAttachment(Attachment attachment)
        {
            // A leading dot is removed and the rest trimmed; an extension without a leading dot is
            // kept as given.
            string extension = attachment.Extension;
            if (extension.StartsWith("."))
            {
                extension = extension.Substring(".".Length).Trim();
            }

            string description = attachment.Description;
            // Example: extension ".pdf" and description "Report" give Info "pdf" and Description
            // "Report.pdf", while "Report.pdf" stays as is; an empty extension leaves the
            // description unchanged.
            if (extension.Length > 0 && !description.EndsWith("." + extension))
            {
                description += "." + extension;
            }

            // Path holds the well ID, which the deletion step looks up in the well repository.
            return new Item
            {
                Info = extension,
                Date = attachment.DateTime,
                Description = description,
                Id = attachment.ID,
                Path = attachment.WellID,
                Person = attachment.ModUser,
                Source = ITEM_SOURCE
            };
        }

        /// Disposes.
        public void Dispose()
        {
            // Unsubscribing first keeps a configuration change from starting a new thread while
            // this one stops; DisposeThread throws if Init was never called.
            configurationController.ConfigurationChanged -= configurationController_ConfigurationChanged;

            DisposeThread();
        }
    }

    /// Data related to the crawl.
    [Serializable]
    public class CrawlerData : ISerializable
    {
        /// <summary>
        /// Both dates are the highest modification dates the database queries reported, used one
        /// day earlier as the next lower bound; null means no bound is known yet.
        /// </summary>
        private DateTime? lastImportedAttachmentDateTime = null;
        private DateTime? lastDeletedAttachmentDateTime = null;
        private string lastCrawlError;
        private bool crawlSuccessful;

        public CrawlerData()
        {
        }

        /// <summary>
        /// Each value is read in its own try block, so serialized data missing a name deserializes
        /// with that field at its default instead of failing as a whole.
        /// </summary>
        protected CrawlerData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // Stored under "LastMaxAttachmentModDate", not the property name; the name must
                // match GetObjectData.
                lastImportedAttachmentDateTime = (DateTime?) info.GetValue("LastMaxAttachmentModDate", typeof(DateTime?));
            }
            catch (SerializationException)
            {
            }

            try
            {
                lastDeletedAttachmentDateTime = (DateTime?) info.GetValue("LastDelAttachmentModDate", typeof(DateTime?));
            }
            catch (SerializationException)
            {
            }

            try
            {
                lastCrawlError = info.GetString("LastCrawlError");
            }
            catch (SerializationException)
            {
            }

            try
            {
                crawlSuccessful = info.GetBoolean("CrawlSuccessful");
            }
            catch (SerializationException)
            {
            }
        }

        /// <summary>
        /// Advanced only after a completed import; reset with the crawler data when the user name
        /// or connection changes.
        /// </summary>
        public DateTime? LastImportedAttachmentDateTime
        {
            get
            {
                return lastImportedAttachmentDateTime;
            }

            set
            {
                lastImportedAttachmentDateTime = value;
            }
        }

        /// The last time any attachments in the database had been deleted while
        /// the program was crawling periodically and we knew both about it and
        /// were able to also delete them from the search index. It's only updated
        /// when the changes have been successfully applied to the search index.
        public DateTime? LastDeletedAttachmentDateTime
        {
            get
            {
                return lastDeletedAttachmentDateTime;
            }

            set
            {
                lastDeletedAttachmentDateTime = value;
            }
        }

        /// <summary>
        /// Cleared after a successful pass and set to "Crawling failed." when a pass throws; a
        /// stopped or skipped pass leaves it unchanged.
        /// </summary>
        public string LastCrawlError
        {
            get
            {
                return lastCrawlError;
            }

            set
            {
                lastCrawlError = value;
            }
        }

        /// <summary>
        /// Set to true after a pass that finishes without stopping; this file never sets it back to
        /// false, and only a fresh CrawlerData starts it at false.
        /// </summary>
        public bool CrawlSuccessful
        {
            get
            {
                return crawlSuccessful;
            }

            set
            {
                crawlSuccessful = value;
            }
        }

        /// <summary>
        /// The four names written here are the ones the deserialization constructor reads back.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LastMaxAttachmentModDate", lastImportedAttachmentDateTime);
            info.AddValue("LastDelAttachmentModDate", lastDeletedAttachmentDateTime);
            info.AddValue("LastCrawlError", lastCrawlError);
            info.AddValue("CrawlSuccessful", crawlSuccessful);
        }
    }
}
