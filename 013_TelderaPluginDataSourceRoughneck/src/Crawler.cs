/*
 * Keeps a local data store in step with remote web services by running one background crawl thread
 * for the configured account, which imports locations, equipment, work orders and attachments on
 * each pass. The constructor creates the record tables and wipes all crawled data when the stored
 * data version is missing or older than CURRENT_DATA_VERSION. Each pass runs ImportCrawlerData,
 * records the error text and success flag on the account's CrawlerData, saves it, then waits on
 * _forceCrawlObject until ForceCrawl or Stop pulses it or ten minutes pass. A token change
 * restarts the crawl through Stop(false) and Init on a new thread, and an account deletion removes
 * that account's records and items. _isStopped, _dataRepository and _crawlerData are shared across
 * threads: Crawl points the last two at the account's objects and Stop resets them to the empty
 * placeholders.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.Plugin.DataSource.Roughneck.Data;
using Teldera.Search;
using Teldera.UI.Framework;
using Teldera.Utility;

using LogManager = log4net.LogManager;
using ILog = log4net.ILog;
using ServiceModel = System.ServiceModel;
using WebServices = Peldetix.Roughneck.WebServices;

namespace Teldera.Plugin.DataSource.Roughneck
{
    using Roughneck = Peldetix.Roughneck.Entities;

    /// <summary>
    /// Manager Class for Crawler
    /// </summary>
    public class Crawler
    {
        /// <summary>
        /// Defines the source value of items for Roughneck
        /// </summary>
        public const String CRAWL_SOURCE = "Roughneck";

        /// <summary>
        /// Data version key in user data
        /// </summary>
        public const String DATA_VERSION_KEY = "Teldera.Plugin.DataSource.Roughneck.Crawler.DataVersionKey";

        /// <summary>
        /// Version of the data to control updates
        /// </summary>
        public const Int32 CURRENT_DATA_VERSION = 22;

        /// <summary>
        /// Lock object
        /// </summary>
        private readonly Object _lockObject = new Object();
        /// <summary>
        /// Lock object for Forcing a Crawl
        /// </summary>
        private readonly Object _forceCrawlObject = new Object();
        /// <summary>
        /// Lock object for the Crawling
        /// </summary>
        private readonly Object _isCrawlingObject = new Object();

        /// <summary>
        /// Crawler Logger
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Crawler));

        /// <summary>
        /// Base date
        /// </summary>
        private static readonly DateTime _baseDateTime = new DateTime(1980, 01, 01);

        /// <summary>
        /// EmptyDataRepository to crawler
        /// </summary>
        private static readonly DataRepository _emptyDataRepository = new DataRepository();

        /// <summary>
        /// EmptyCrawlerData to crawler
        /// </summary>
        private static readonly CrawlerData _emptyCrawlerData = new CrawlerData();

        /// <summary>
        /// Event fired when the crawler is started
        /// </summary>
        public event EventHandler CrawlInitialized;
        /// <summary>
        /// Event fired when the Crawling starts
        /// </summary>
        public event EventHandler CrawlStarted;
        /// <summary>
        /// Event fired when the Crawling finishes
        /// </summary>
        public event EventHandler CrawlCompleted;

        /// <summary>
        /// Configuration Controller
        /// </summary>
        private readonly ConfigurationController _configurationController;
        /// <summary>
        /// Reference to the Manager for the Crawler
        /// </summary>
        private readonly DataStoreManager _dataStoreManager;
        /// <summary>
        /// Reference for the View object
        /// </summary>
        private readonly View _view;

        /// <summary>
        /// Thread for Crawler
        /// </summary>
        private Thread _crawlThread;

        /// <summary>
        /// Indicates stopped
        /// </summary>
        private volatile Boolean _isStopped;

        /// <summary>
        /// Indicates disposed
        /// </summary>
        private volatile Boolean _isDisposed;

        /// <summary>
        /// Roughneck site
        /// </summary>
        private volatile DataRepository _dataRepository = _emptyDataRepository;
        /// <summary>
        /// Crawler properties for the current account
        /// </summary>
        private volatile CrawlerData _crawlerData = _emptyCrawlerData;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Teldera.Plugin.DataSource.Roughneck.Crawler class 
        /// with specified arguments.
        /// </summary>
        /// <param name="configurationController">Configuration Controller</param>
        /// <param name="dataStoreManager">Manager for Crawler</param>
        /// <param name="view">View Object</param>
        /// <exception cref="ArgumentNullException">
        /// <para>The configurationController parameter is null.</para>
        /// <para>-or-</para>
        /// <para>dataStoreManager parameter is null.</para>
        /// <para>-or-</para>
        /// <para>view parameter is null.</para>
        /// </exception>
        public Crawler(ConfigurationController configurationController, DataStoreManager dataStoreManager, View view)
        {
            // Validation runs before any field is set, so a null argument throws before tables are
            // created or handlers are subscribed.
            ArgumentValidator.ValidateNotNull(configurationController, "configurationController");
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
            ArgumentValidator.ValidateNotNull(view, "view");

            _configurationController = configurationController;
            _dataStoreManager = dataStoreManager;
            _view = view;

            // The four tables are created before the version check because DeleteAccountData below
            // deletes from each of them.
            dataStoreManager.Record.CreateTable<CrawlerData>(false);
            dataStoreManager.Record.CreateTable<LocationLocal>(false);
            dataStoreManager.Record.CreateTable<EquipmentLocal>(false);
            dataStoreManager.Record.CreateTable<WorkOrderLocal>(false);

            // Stays false only when the key exists, its value is non-null and it is at least
            // CURRENT_DATA_VERSION; for example a stored 21 is below 22 and triggers a wipe, while
            // 22 keeps existing data.
            Boolean unsupportedDataVersion = false;
            try
            {
                // GetUserData is called twice: once for the null test and once for the comparison.
                // The (Int32) cast throws if the stored value has another type, and the catch
                // below then treats that as unsupported.
                unsupportedDataVersion = !dataStoreManager.UserData.IsUserDataStored(DATA_VERSION_KEY) ||
                    dataStoreManager.UserData.GetUserData(DATA_VERSION_KEY) == null ||
                    (Int32)dataStoreManager.UserData.GetUserData(DATA_VERSION_KEY) < CURRENT_DATA_VERSION;
            }
            catch (Exception exception)
            {
                // Any failure while reading the version is logged and counted as unsupported, so
                // unreadable version data leads to a full reset instead of a failed constructor.
                _logger.Error("Get user data DataVersionKey", exception);

                unsupportedDataVersion = true;
            }

            if (unsupportedDataVersion)
            {
                // The current version is stored first. DeleteAccountData(null) then removes
                // crawler records, the local location, equipment and work order rows, and every
                // item whose source is CRAWL_SOURCE, for all accounts.
                dataStoreManager.UserData.SetUserData(DATA_VERSION_KEY, CURRENT_DATA_VERSION);

                DeleteAccountData(null);
            }

            // These two handlers are removed again in Dispose. A token change restarts crawling,
            // and an account deletion removes that account's data on a separate thread.
            configurationController.AuthenticationTokenChanged += OnAuthenticationTokenChanged;
            configurationController.AccountDeleted += OnAccountDeleted;
        }

        #endregion

        #region Public Members

        #region Properties

        /// <summary>
        /// Gets the data repository for the current account
        /// </summary>
        public DataRepository DataRepository
        {
            get
            {
                // Returns the shared empty placeholder until Crawl assigns the account's
                // repository, and again after Stop resets it, so callers get a non-null object in
                // every state. The field is volatile, so other threads see the latest assignment.
                return _dataRepository;
            }
        }

        /// <summary>
        /// Gets the crawler properties for the current account
        /// </summary>
        public CrawlerData CrawlerData
        {
            get
            {
                // Follows the same placeholder rule as DataRepository: _emptyCrawlerData until
                // Crawl loads the account's record, and again after Stop.
                return _crawlerData;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the CrawlInitialized event.
        /// </summary>
        protected virtual void OnCrawlInitialized(EventArgs e)
        {
            // Called only from Crawl, so handlers run on the crawl thread, not on the UI thread.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (CrawlInitialized != null)
            {
                CrawlInitialized(this, e);
            }
        }

        /// <summary>
        /// Raises the CrawlStarted event.
        /// </summary>
        protected virtual void OnCrawlStarted(EventArgs e)
        {
            // Raised on the crawl thread once per loop iteration, before ImportCrawlerData runs.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (CrawlStarted != null)
            {
                CrawlStarted(this, e);
            }
        }

        /// <summary>
        /// Raises the CrawlCompleted event.
        /// </summary>
        protected virtual void OnCrawlCompleted(EventArgs e)
        {
            // Raised on the crawl thread from the finally block of each pass, whether the import
            // succeeded or failed, and before the crawl record is saved.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (CrawlCompleted != null)
            {
                CrawlCompleted(this, e);
            }
        }

        /// <summary>
        /// Occurs when the authentication token changed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnAuthenticationTokenChanged(object sender, EventArgs e)
        {
            // TryEnter is only a probe. If another thread holds _lockObject, as a running restart
            // or Dispose does, this notification is dropped instead of queued. When the lock is
            // free it is released at once and the restart runs on a new thread, so the thread that
            // raised the event is not blocked while Stop waits for the crawl thread to end.
            if (Monitor.TryEnter(_lockObject))
            {
                Monitor.Exit(_lockObject);

                new Thread(delegate()
                {
                    // The worker holds _lockObject across the whole Stop-then-Init sequence, which
                    // serializes it with Dispose because Dispose takes the same lock.
                    Monitor.Enter(_lockObject);

                    try
                    {
                        // _isDisposed is checked both before and after Stop. Dispose can set it
                        // while Stop is waiting on Join, and the second check then keeps Init from
                        // starting a new crawl thread.
                        if (_isDisposed)
                        {
                            return;
                        }

                        // Stop if we are already crawling.
                        Stop(false);

                        if (_isDisposed)
                        {
                            return;
                        }

                        // Start new crawling
                        Init();
                    }
                    finally
                    {
                        Monitor.Exit(_lockObject);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Occurs when an account has been deleted from the list
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnAccountDeleted(object sender, AccountDeletedEventArgs e)
        {
            // Runs on a new thread so the event source returns at once. e.AccountName is captured
            // by the delegate and passed to DeleteAccountData.
            new Thread(delegate()
            {
                DeleteAccountData(e.AccountName);
            }).Start();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the Site Properties by Account Name
        /// </summary>
        /// <param name="accountName">Account name</param>
        /// <returns>The Roughneck Site Properties</returns>
        /// <exception cref="ArgumentNullException">accountName is null.</exception>
        /// <exception cref="ArgumentException">accountName is empty.</exception>
        public CrawlerData GetCrawlerDataByAccount(String accountName)
        {
            // Null and empty names throw here, before any lookup.
            ArgumentValidator.ValidateNotNullAndEmpty(accountName, "accountName");

            // For the active account the live in-memory _crawlerData is returned, which can hold
            // values not yet saved by UpdateRecord. Any other account is read from the store.
            if (accountName == _configurationController.AccountName && _configurationController.AccountName != null)
            {
                return _crawlerData;
            }

            // GetCrawlerData also creates and stores a new record when the account has none, so
            // this lookup can write to the store.
            return GetCrawlerData(accountName);
        }

        /// <summary>
        /// Starts the crawler
        /// </summary>
        public void Init()
        {
            // Start throws InvalidOperationException if a crawl thread already exists, so a
            // running crawler must be stopped before Init is called again.
            Start();
        }

        /// <summary>
        /// Disposes the crawler. 
        /// </summary>
        public void Dispose()
        {
            // Set before unsubscribing and before taking the lock, so a restart worker already
            // waiting on _lockObject sees it and returns without calling Init.
            _isDisposed = true;

            _configurationController.AuthenticationTokenChanged -= OnAuthenticationTokenChanged;
            _configurationController.AccountDeleted -= OnAccountDeleted;

            // Taken with the lock that restart workers hold. The null check is needed because Stop
            // throws when no thread exists. Stop(true) pulses an idle crawl thread and aborts one
            // that is inside a web-service call.
            lock (_lockObject)
            {
                if (_crawlThread != null)
                {
                    Stop(true);
                }
            }
        }

        /// <summary>
        /// Forces a Crawl
        /// </summary>
        public void ForceCrawl()
        {
            // TryEnter succeeds only while no crawl thread owns _forceCrawlObject, for example
            // while it is inside Monitor.Wait, which releases the lock. During an import the crawl
            // thread owns it, so the request is dropped rather than queued. Pulse wakes the
            // waiting thread early, so the next pass starts before the ten-minute timeout. If no
            // thread is waiting, the pulse has no effect.
            if (Monitor.TryEnter(_forceCrawlObject))
            {
                try
                {
                    Monitor.Pulse(_forceCrawlObject);
                }
                finally
                {
                    Monitor.Exit(_forceCrawlObject);
                }
            }
        }

        /// <summary>
        /// Adds or updates the item
        /// </summary>
        /// <param name="item">Item to be added or updated</param>
        /// <exception cref="ArgumentNullException">item is null.</exception>
        public void AddOrUpdateItem(Item item)
        {
            // Matches by source, ItemType.File and id. An existing item is updated from the new
            // one, and otherwise the new item is created.
            Item itemStore = _dataStoreManager.Item.GetItem(item.Source, ItemType.File, item.Id);

            if (itemStore == null)
            {
                _dataStoreManager.Item.CreateItem(item);
            }
            else
            {
                _dataStoreManager.Item.UpdateItem(itemStore, item);
            }
        }

        /// <summary>
        /// Deletes an item
        /// </summary>
        /// <param name="item">Item to be deleted</param>
        /// <exception cref="ArgumentNullException">item is null.</exception>
        public void DeleteItem(Item item)
        {
            // Passed directly to the item store with no lookup, so the store decides how the item
            // is matched.
            _dataStoreManager.Item.DeleteItem(item);
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the crawler.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The crawler has been already started.
        /// </exception>
        private void Start()
        {
            // _crawlThread stays non-null from Start until Stop clears it after Join, even when
            // Crawl has already returned early.
            if (_crawlThread != null)
            {
                throw new InvalidOperationException("Crawler was already started.");
            }

            _crawlThread = new Thread(Crawl);
            // Apartment state must be set while the thread is still unstarted, so it comes before
            // Start.
            _crawlThread.SetApartmentState(ApartmentState.STA);
            _crawlThread.Start();
        }

        /// <summary>
        /// Stops the crawler.
        /// </summary>
        /// <exception cref="InvalidOperationException">The crawler has not been started.</exception>
        private void Stop(Boolean abort)
        {
            // Without a thread there is nothing to signal or join, so the call throws instead of
            // resetting state.
            if (_crawlThread == null)
            {
                throw new InvalidOperationException("Crawler has not been started.");
            }

            // Signal the crawl that we are done.      
            _isStopped = true;

            // Monitor.Enter blocks until the crawl thread releases _forceCrawlObject, which
            // happens inside Monitor.Wait or when Crawl exits. If an import is running, it returns
            // at its next _isStopped check, the loop skips Wait and the thread ends. If the thread
            // is waiting, the pulse wakes it, the loop sees _isStopped and ends.
            if (!abort)
            {
                Monitor.Enter(_forceCrawlObject);

                try
                {
                    // Force the crawl to look at _isStopped.
                    Monitor.Pulse(_forceCrawlObject);
                }
                finally
                {
                    Monitor.Exit(_forceCrawlObject);
                }
            }
            // Abort without notice to just close.
            else
            {
                // The probe succeeds when the crawl thread is not inside a web-service call,
                // because it holds _isCrawlingObject only around those calls. In that case the
                // thread is pulsed as in the non-abort path. If the probe fails, the thread is
                // inside a call and is aborted. Exceptions thrown by Abort itself are ignored.
                if (Monitor.TryEnter(_isCrawlingObject))
                {
                    Monitor.Exit(_isCrawlingObject);

                    Monitor.Enter(_forceCrawlObject);

                    try
                    {
                        // Force the crawl to look at _isStopped.
                        Monitor.Pulse(_forceCrawlObject);
                    }
                    finally
                    {
                        Monitor.Exit(_forceCrawlObject);
                    }
                }
                // Abort because is crawling 
                else
                {
                    try
                    {
                        _crawlThread.Abort();
                    }
                    catch { }
                }
            }

            // Join waits for the crawl thread on every path, so no crawl code is running when the
            // fields are reset. _isStopped is cleared last, so the next Start runs a live loop.
            _crawlThread.Join();
            _crawlThread = null;

            // Restoring the placeholders means DataRepository and CrawlerData no longer expose the
            // stopped account's objects.
            _dataRepository = _emptyDataRepository;
            _crawlerData = _emptyCrawlerData;
            _isStopped = false;
        }

        /// <summary>
        /// Crawls the Roughneck site.
        /// </summary>
        private void Crawl()
        {
            // The crawl thread holds _forceCrawlObject for its whole life except inside
            // Monitor.Wait. ForceCrawl and Stop therefore reach it only between passes.
            Monitor.Enter(_forceCrawlObject);

            try
            {
                try
                {
                    // Without an account name or token the thread exits at once. The fields keep
                    // their placeholders, no event is raised, and _crawlThread stays set until
                    // Stop.
                    if (_configurationController.AccountName == null || _configurationController.AuthenticationToken == null)
                    {
                        return;
                    }

                    // Define the drive
                    _dataRepository = new DataRepository(_dataStoreManager, _configurationController.AccountName);

                    // Loads or creates the account's stored record. Its CrawlSuccessful flag
                    // decides in ImportCrawlerData whether only modified entities or the full
                    // lists are fetched.
                    _crawlerData = GetCrawlerData(_configurationController.AccountName);

                    // Raised once, after both fields point at the account's objects, so handlers
                    // can read DataRepository and CrawlerData.
                    OnCrawlInitialized(EventArgs.Empty);

                    // Continue to crawl until we're asked to stop.
                    while (!_isStopped)
                    {
                        // Used only to log the duration of each pass.
                        DateTime start = DateTime.Now;

                        OnCrawlStarted(EventArgs.Empty);

                        try
                        {
                            // ImportCrawlerData also returns normally when it stops early. On a
                            // normal return the error text is cleared, but CrawlSuccessful is set
                            // only while the stop flag is still false, so a pass cut short by Stop
                            // leaves the flag as it was.
                            ImportCrawlerData();

                            _crawlerData.LastCrawlError = null;
                            if (!_isStopped)
                            {
                                _crawlerData.CrawlSuccessful = true;
                            }
                        }
                        catch (ServiceModel.FaultException<WebServices.ServerError> exception)
                        {
                            // Only an invalid-token fault while the crawler is still running
                            // prompts the user: a message box marshalled to the sidebar's UI
                            // thread, then the configuration form for the current account. Every
                            // fault is logged with its type and message. CrawlSuccessful is not
                            // changed, so the next pass uses the same fetch mode.
                            if (!_isStopped && (exception.Detail.Type == WebServices.ServerErrorType.InvalidAuthenticationToken))
                            {
                                ShowMessageBox();
                                _configurationController.ShowConfigurationForm(_view.Sidebar,
                                    _configurationController.AccountName);
                            }

                            _logger.Error(String.Format("Soap fault to crawl Type: {0} Message: {1}", exception.Detail.Type, exception.Detail.Message), exception.InnerException);

                            _crawlerData.LastCrawlError = "Crawl error, checks log file for details.";
                        }
                        catch (Exception exception)
                        {
                            // Any other exception is logged and records the same generic error
                            // text. The loop continues, so the pass is retried after the wait.
                            _logger.Error("Crawl", exception);

                            _crawlerData.LastCrawlError = "Crawl error, checks log file for details.";
                        }
                        finally
                        {
                            // Runs after every pass: CrawlCompleted fires, then the record is
                            // saved with the error text, flags and any watermarks set by
                            // ImportCrawlerData. If UpdateRecord throws, the outer catch logs it
                            // and the thread ends.
                            OnCrawlCompleted(EventArgs.Empty);

                            _dataStoreManager.Record.UpdateRecord(_crawlerData);
                        }

                        // Measured from the start of this pass, including the CrawlStarted and
                        // CrawlCompleted handlers.
                        _logger.DebugFormat("Crawler complete in {0}", (DateTime.Now - start));

                        // Waits at most 600000 milliseconds, which is ten minutes. Wait releases
                        // _forceCrawlObject so that ForceCrawl or Stop can pulse it, and it takes
                        // the lock back before returning. The wait is skipped once a stop has been
                        // requested, so the loop exits at once.
                        if (!_isStopped)
                        {
                            Monitor.Wait(_forceCrawlObject, 600000);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Covers failures outside a single pass, such as loading the record or saving
                    // it. The thread then ends, and Stop still has to be called before Init can
                    // start a new one.
                    _logger.Error("Crawl Exception", exception);
                }
            }
            finally
            {
                Monitor.Exit(_forceCrawlObject);
            }
        }

        /// <summary>
        /// Gets the Roughneck Site Properties by Account Name
        /// </summary>
        /// <param name="accountName">Account name</param>
        /// <returns>The Roughneck Site Properties</returns>
        /// <exception cref="ArgumentNullException">accountName is null.</exception>
        /// <exception cref="ArgumentException">accountName is empty.</exception>
        private CrawlerData GetCrawlerData(String accountName)
        {
            // Only the first stored record for the account is used. If none exists, a new record
            // is created, stored and returned.
            IList<CrawlerData> crawlerData = _dataStoreManager.Record.GetRecords<CrawlerData>(accountName);

            if (crawlerData.Count > 0)
            {
                return crawlerData[0];
            }

            CrawlerData data = new CrawlerData(accountName);

            _dataStoreManager.Record.CreateRecord(data);

            return data;
        }

        /// <summary>
        /// Shows message box on UI thread.
        /// </summary>
        private void ShowMessageBox()
        {
            // When called off the UI thread, the method re-invokes itself synchronously on the
            // sidebar's thread, so the crawl thread blocks until the user closes the box.
            if (_view.Sidebar.InvokeRequired)
            {
                _view.Sidebar.Invoke(new ThreadStart(ShowMessageBox));
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(_view.Sidebar, Helper.REAUTHENTICATION_ERROR_MESSAGE, Helper.APPLICATION_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Performs import of the crawler data
        /// </summary>
        /// <exception cref="ArgumentNullException">crawlerData is null.</exception>
        private void ImportCrawlerData()
        {
            // Shared start time for all of the stage timing logs in this method.
            DateTime baseTime = DateTime.Now;

            // Each entity type has its own watermark. A missing one falls back to the base date
            // with Unspecified kind, which is only used when CrawlSuccessful selects incremental
            // fetches.
            DateTime lastImportedLocationDateTime = _crawlerData.LastImportedLocationDateTime ?? DateTime.SpecifyKind(_baseDateTime, DateTimeKind.Unspecified);
            DateTime lastImportedEquipmentDateTime = _crawlerData.LastImportedEquipmentDateTime ?? DateTime.SpecifyKind(_baseDateTime, DateTimeKind.Unspecified);
            DateTime lastImportedWorkOrderDateTime = _crawlerData.LastImportedWorkOrderDateTime ?? DateTime.SpecifyKind(_baseDateTime, DateTimeKind.Unspecified);
            DateTime lastImportedAttachmentDateTime = _crawlerData.LastImportedAttachmentDateTime ?? DateTime.SpecifyKind(_baseDateTime, DateTimeKind.Unspecified);

            // Check stop before call the web service
            Monitor.Enter(_isCrawlingObject);

            // _isStopped is checked again after _isCrawlingObject is taken, so a stop requested
            // while waiting for the lock skips the call. Holding the lock only around calls is
            // what lets Stop(true) detect an in-flight call.
            try
            {
                if (_isStopped)
                {
                    return;
                }

                // Attachment permissions for locations, equipment and work orders are read fresh
                // on each pass and copied onto the crawl record. Each call uses its own channel
                // factory, which is destroyed in finally even when the call throws.
                ServiceModel.ChannelFactory<WebServices.IAttachmentWebService> factory = Helper.CreateChannelFactory<WebServices.IAttachmentWebService>();

                try
                {
                    WebServices.IAttachmentWebService attachmentWebService = factory.CreateChannel();

                    Roughneck.AttachmentAuthorization attachmentAuthorization = attachmentWebService.CheckAuthorization(_configurationController.AuthenticationToken);

                    _crawlerData.ModifyAttachmentInLocation = attachmentAuthorization.ModifyAttachmentInLocation;
                    _crawlerData.ModifyAttachmentInEquipment = attachmentAuthorization.ModifyAttachmentInEquipment;
                    _crawlerData.ModifyAttachmentInWorkOrder = attachmentAuthorization.ModifyAttachmentInWorkOrder;
                }
                finally
                {
                    Helper.DestroyChannelFactory<WebServices.IAttachmentWebService>(factory);
                }
            }
            finally
            {
                Monitor.Exit(_isCrawlingObject);
            }

            // Checks between stages let a stop end the pass. An early return leaves every stored
            // watermark unchanged, because the watermarks are assigned only at the end.
            if (_isStopped)
            {
                return;
            }

            // Get Locations
            Monitor.Enter(_isCrawlingObject);

            IList<Roughneck.Location> locations;

            try
            {
                if (_isStopped)
                {
                    return;
                }

                ServiceModel.ChannelFactory<WebServices.ILocationWebService> factory = Helper.CreateChannelFactory<WebServices.ILocationWebService>();

                try
                {
                    WebServices.ILocationWebService locationWebService = factory.CreateChannel();

                    // After a completed pass, only entities modified since the watermark minus one
                    // day are requested; otherwise the full list is fetched. For example, a
                    // watermark of 10:00 on one day requests changes from 10:00 the day before, so
                    // some entities are fetched and applied again.
                    if (_crawlerData.CrawlSuccessful)
                    {
                        locations = new List<Roughneck.Location>(locationWebService.GetModifiedLocations(_configurationController.AuthenticationToken, true, GetImportedDateTime(lastImportedLocationDateTime)));

                        _logger.DebugFormat("Locations modified obtained in {0} - LastImportedDateTime {1}", locations.Count, GetImportedDateTime(lastImportedLocationDateTime));
                    }
                    else
                    {
                        locations = new List<Roughneck.Location>(locationWebService.GetLocations(_configurationController.AuthenticationToken));

                        _logger.DebugFormat("Locations modified all obtained in {0}", locations.Count);
                    }
                }
                finally
                {
                    Helper.DestroyChannelFactory<WebServices.ILocationWebService>(factory);
                }
            }
            finally
            {
                Monitor.Exit(_isCrawlingObject);
            }

            if (_isStopped)
            {
                return;
            }

            // Entries flagged as deleted remove the local copy by id, and all others are added or
            // updated. The watermark advances to the newest Modified value seen, but stays in a
            // local variable until the end of the method.
            foreach (Roughneck.Location location in locations)
            {
                // The Web Service returns Deleted items to update in the database so just delete them
                if (!location.IsDeleted)
                {
                    _dataRepository.AddOrUpdateLocation(location);
                }
                else
                {
                    _dataRepository.DeleteLocation(location.Id);
                }

                if (lastImportedLocationDateTime < location.Modified)
                {
                    lastImportedLocationDateTime = location.Modified;
                }
            }

            // Called once after all locations are applied and before the equipment call.
            _dataRepository.Flush();

            _logger.DebugFormat("Import complete in {0}", (DateTime.Now - baseTime));

            // Get Equipment
            Monitor.Enter(_isCrawlingObject);

            IList<Roughneck.Equipment> equipments;

            try
            {
                if (_isStopped)
                {
                    return;
                }

                ServiceModel.ChannelFactory<WebServices.IEquipmentWebService> factory = Helper.CreateChannelFactory<WebServices.IEquipmentWebService>();

                try
                {
                    WebServices.IEquipmentWebService equipmentWebService = factory.CreateChannel();

                    // Same pattern as locations: incremental with a one-day overlap after a
                    // successful pass, full list otherwise.
                    if (_crawlerData.CrawlSuccessful)
                    {
                        equipments = new List<Roughneck.Equipment>(equipmentWebService.GetModifiedEquipment(_configurationController.AuthenticationToken, true, GetImportedDateTime(lastImportedEquipmentDateTime)));

                        _logger.DebugFormat("Equipments modified obtained in {0} - LastImportedDateTime {1}", equipments.Count, GetImportedDateTime(lastImportedEquipmentDateTime));
                    }
                    else
                    {
                        equipments = new List<Roughneck.Equipment>(equipmentWebService.GetEquipment(_configurationController.AuthenticationToken));

                        _logger.DebugFormat("Equipment modified all obtained in {0}", equipments.Count);
                    }
                }
                finally
                {
                    Helper.DestroyChannelFactory<WebServices.IEquipmentWebService>(factory);
                }
            }
            finally
            {
                Monitor.Exit(_isCrawlingObject);
            }

            if (_isStopped)
            {
                return;
            }

            // Same apply and watermark rules as locations, using the equipment's Modified value.
            foreach (Roughneck.Equipment equipment in equipments)
            {
                // The Web Service returns Deleted items to update in the database so just delete them
                if (!equipment.IsDeleted)
                {
                    _dataRepository.AddOrUpdateEquipment(equipment);
                }
                else
                {
                    _dataRepository.DeleteEquipment(equipment.Id);
                }

                if (lastImportedEquipmentDateTime < equipment.Modified)
                {
                    lastImportedEquipmentDateTime = equipment.Modified;
                }
            }

            _dataRepository.Flush();

            _logger.DebugFormat("Import complete in {0}", (DateTime.Now - baseTime));

            // Get WorkOrders
            Monitor.Enter(_isCrawlingObject);

            IList<Roughneck.WorkOrder> workOrders;

            try
            {
                if (_isStopped)
                {
                    return;
                }

                ServiceModel.ChannelFactory<WebServices.IWorkOrderWebService> factory = Helper.CreateChannelFactory<WebServices.IWorkOrderWebService>();

                try
                {
                    WebServices.IWorkOrderWebService workOrderWebService = factory.CreateChannel();

                    // Same incremental or full selection as locations and equipment, using the
                    // work order watermark.
                    if (_crawlerData.CrawlSuccessful)
                    {
                        workOrders = new List<Roughneck.WorkOrder>(workOrderWebService.GetModifiedWorkOrders(_configurationController.AuthenticationToken, true, GetImportedDateTime(lastImportedWorkOrderDateTime)));

                        _logger.DebugFormat("WorkOrders modified obtained in {0} - LastImportedDateTime {1}", workOrders.Count, GetImportedDateTime(lastImportedWorkOrderDateTime));
                    }
                    else
                    {
                        workOrders = new List<Roughneck.WorkOrder>(workOrderWebService.GetWorkOrders(_configurationController.AuthenticationToken));

                        _logger.DebugFormat("WorkOrders modified all obtained in {0}", workOrders.Count);
                    }
                }
                finally
                {
                    Helper.DestroyChannelFactory<WebServices.IWorkOrderWebService>(factory);
                }
            }
            finally
            {
                Monitor.Exit(_isCrawlingObject);
            }

            if (_isStopped)
            {
                return;
            }

            // Same apply and watermark rules as the earlier stages, using the work order's
            // Modified value.
            foreach (Roughneck.WorkOrder workOrder in workOrders)
            {
                // The Web Service returns Deleted items to update in the database so just delete them
                if (!workOrder.IsDeleted)
                {
                    _dataRepository.AddOrUpdateWorkOrder(workOrder);
                }
                else
                {
                    _dataRepository.DeleteWorkOrder(workOrder.Id);
                }

                if (lastImportedWorkOrderDateTime < workOrder.Modified)
                {
                    lastImportedWorkOrderDateTime = workOrder.Modified;
                }
            }

            _dataRepository.Flush();

            _logger.DebugFormat("Import complete in {0}", (DateTime.Now - baseTime));

            // Get Attachments
            Monitor.Enter(_isCrawlingObject);

            ICollection<Roughneck.Attachment> attachments;

            try
            {
                if (_isStopped)
                {
                    return;
                }

                ServiceModel.ChannelFactory<WebServices.IAttachmentWebService> factory = Helper.CreateChannelFactory<WebServices.IAttachmentWebService>();

                try
                {
                    WebServices.IAttachmentWebService attachmentWebService = factory.CreateChannel();

                    // The returned collection is used as is, not copied into a new list as in the
                    // other stages.
                    if (_crawlerData.CrawlSuccessful)
                    {
                        attachments = attachmentWebService.GetModifiedAttachments(_configurationController.AuthenticationToken, GetImportedDateTime(lastImportedAttachmentDateTime));

                        _logger.DebugFormat("Attachments modified obtained in {0} - LastImportedDateTime {1}", attachments.Count, GetImportedDateTime(lastImportedAttachmentDateTime));
                    }
                    else
                    {
                        attachments = attachmentWebService.GetAttachments(_configurationController.AuthenticationToken);

                        _logger.DebugFormat("Attachments modified all obtained in {0}", attachments.Count);
                    }
                }
                finally
                {
                    Helper.DestroyChannelFactory<WebServices.IAttachmentWebService>(factory);
                }
            }
            finally
            {
                Monitor.Exit(_isCrawlingObject);
            }

            if (_isStopped)
            {
                return;
            }

            // Attachments become search items, not repository rows. Both lists are filled first,
            // so the store is written only after all attachments are converted.
            IList<Item> itemsAdd = new List<Item>();
            IList<Item> itemsDelete = new List<Item>();

            foreach (Roughneck.Attachment attachment in attachments)
            {
                Item item = new Item();
                // Id comes from the account name and attachment id, and Path from the parent type
                // and id. Deleted attachments are built the same way before going to DeleteItems.
                item.Id = Helper.BuildIdFieldValue(_configurationController.AccountName, attachment.Id);
                item.Date = attachment.Created;
                item.Description = attachment.OriginalName;
                item.Info = attachment.Size.ToString();
                item.Path = Helper.BuildPathFieldValue(attachment.ParentType, attachment.ParentId);
                item.Source = CRAWL_SOURCE;

                if (!attachment.IsDeleted)
                {
                    itemsAdd.Add(item);
                }
                else
                {
                    itemsDelete.Add(item);
                }

                // The attachment watermark follows LastModified, while the other entity types use
                // Modified.
                if (lastImportedAttachmentDateTime < attachment.LastModified)
                {
                    lastImportedAttachmentDateTime = attachment.LastModified;
                }
            }

            _logger.DebugFormat("Items to Add/Update created for Attachments in {0} Add {1} Delete {2}", (DateTime.Now - baseTime), itemsAdd.Count, itemsDelete.Count);

            // Last stop check. After this point the item writes and all four watermarks are
            // applied even if a stop is requested.
            if (_isStopped)
            {
                return;
            }

            // Added and updated items are written before deleted ones are removed.
            _dataStoreManager.Item.CreateOrUpdateItems(itemsAdd);

            _dataStoreManager.Item.DeleteItems(itemsDelete);

            // The watermarks are set on the in-memory crawl data only, after the item writes
            // above succeed. They are stored by UpdateRecord in Crawl.
            _crawlerData.LastImportedLocationDateTime = lastImportedLocationDateTime;
            _crawlerData.LastImportedEquipmentDateTime = lastImportedEquipmentDateTime;
            _crawlerData.LastImportedWorkOrderDateTime = lastImportedWorkOrderDateTime;
            _crawlerData.LastImportedAttachmentDateTime = lastImportedAttachmentDateTime;

            _logger.DebugFormat("Create or Delete items for Attachments complete in {0}", (DateTime.Now - baseTime));
        }

        /// <summary>
        /// Deletes all the account data. 
        /// </summary>
        /// <param name="accountName">Account to remove, or null to remove all accounts</param>
        private void DeleteAccountData(String accountName)
        {
            // Defines if it is a delete all account or one account
            Boolean isAllAccounts = accountName == null;

            // The same accountName, possibly null, is passed to every delete. For the local tables
            // it is the second argument.
            _dataStoreManager.Record.DeleteRecords<CrawlerData>(accountName);

            _dataStoreManager.Record.DeleteRecords<LocationLocal>(null, accountName);
            _dataStoreManager.Record.DeleteRecords<EquipmentLocal>(null, accountName);
            _dataStoreManager.Record.DeleteRecords<WorkOrderLocal>(null, accountName);

            // For all accounts, every item with source CRAWL_SOURCE is removed. For one account,
            // only items matching both that source and the query from BuildAccountSearchQuery are
            // removed.
            if (isAllAccounts)
            {
                _dataStoreManager.Item.DeleteItems(_dataStoreManager.Item.GetItems(CRAWL_SOURCE, null, null));
            }
            else
            {
                ISearchQuery query = new CompositeSearchQuery(
                    CompositionType.And,
                    new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, CRAWL_SOURCE),
                    Helper.BuildAccountSearchQuery(accountName));

                _dataStoreManager.Item.DeleteItems(_dataStoreManager.Item.GetItems(query));
            }
        }

        /// <summary>
        /// Gets the Imported DateTime based on Modified DateTime
        /// </summary>
        /// <param name="modifiedDateTime">Modified DateTime</param>
        /// <returns>Imported DateTime</returns>
        private DateTime GetImportedDateTime(DateTime modifiedDateTime)
        {
            // Steps back one day to give incremental queries an overlap; for example, 12:00 gives
            // 12:00 on the previous day. AddDays throws ArgumentOutOfRangeException when the
            // result would fall before DateTime.MinValue, and the base date is returned instead.
            try
            {
                return modifiedDateTime.AddDays(-1);
            }
            catch (Exception)
            {
                return DateTime.SpecifyKind(_baseDateTime, DateTimeKind.Unspecified);
            }
        }

        #endregion
    }
}
