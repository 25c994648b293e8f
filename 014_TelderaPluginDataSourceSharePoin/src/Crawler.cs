/*
 * Keeps a local item index and folder tree in step with the configured SharePoint sites. A single
 * background thread, started by Init, takes sites from a queue, crawls each one through the site
 * and folder partial methods, replaces that site's stored items and commits its tree to the folder
 * manager, then sleeps ten minutes or until Interrupt wakes it. When the queue is empty and no
 * edit is running, each pass first refills it with every configured site. Folder and file edits go
 * to the server through SharePointApi and are mirrored in the item store and tree; each is wrapped
 * in StopWebServiceCommands and RestartWebServiceCommands, whose counter makes a running crawl
 * abort its proxies, stop and re-queue its site. Configuration events queue added sites and purge
 * removed ones, and every folder-structure change is saved as user data for the next start.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

using System.IO;
using System.Web.Services.Protocols;

using System.Threading;


using log4net;
using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.SPWebsService;
using Teldera.Plugin.DataSource.SharePoint.SPListsService;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.API.Raw;

using Teldera.UI.Framework;

using Teldera.Search;

using Teldera.Utility;
using System.Windows.Forms;


namespace Teldera.Plugin.DataSource.SharePoint
{
    public partial class Crawler
    {

        #region Fields

        /// <summary>
        /// Guards _isCrawling so CrawlSite and HandleCrawlNow see one consistent state while
        /// choosing between queuing and waking the thread. Where both locks are held, this one is
        /// taken before the sitesToCrawl lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Guards the _interruptWSCommand counter. The crawler thread also takes it while holding
        /// the sitesToCrawl lock, through _isWebServiceCommandsStopped.
        /// </summary>
        private readonly object _syncRootWsCommand = new object();

        /// <summary>
        /// Source value stamped on crawled items. DeleteItemsBySite, GetItemsByParent and
        /// GetItemBySource filter on it to pick out SharePoint items from the rest of the shared
        /// store.
        /// </summary>
        public const string ITEM_SOURCE = "SharePoint";
        private static readonly ILog logger = LogManager.GetLogger(typeof(Crawler));
        /// <summary>
        /// User-data key under which the folder manager's AllSites list is saved on each structure
        /// change and read back when the crawler thread starts.
        /// </summary>
        public const string CRAWLED_SITES_KEY = "Teldera.Plugin.DataSource.SharePoint.Crawler.CrawledSites";

        private readonly ConfigurationController _configurationController;
        private readonly DataStoreManager _datastoreManager;
        /// <summary>
        /// Created and owned by this crawler. Its FolderStructureChanged event is what persists the
        /// tree.
        /// </summary>
        private readonly FolderStructureManager _folderManager;

        /// <summary>
        /// Set only by CloseCrawlerThread and polled by the crawl loops and recursive steps, so a
        /// shutdown ends a pass early. It is reset to false after the thread has been joined.
        /// </summary>
        private volatile bool _closeThread = false;
        /// <summary>
        /// True while the thread is inside a pass, from its start until the pass's finally block.
        /// CrawlSite and HandleCrawlNow read it to queue quietly instead of interrupting, and the
        /// SiteRemoved handler reads it to decide whether to restart the thread.
        /// </summary>
        private volatile bool _isCrawling = false;
        /// <summary>
        /// this flag indicates that whether the crawler should interrupt crawling
        /// </summary>
        private volatile int _interruptWSCommand = 0;

        /// <summary>
        /// Proxies in use by the current crawl or refresh, kept so StopWebServiceCommands and
        /// CloseCrawlerThread can abort their blocking calls. All three lists are emptied after
        /// each site and after every abort.
        /// </summary>
        private readonly IList<Webs> webCommandList = new List<Webs>();
        
        private readonly IList<Lists> listCommandList = new List<Lists>();
        
        private readonly IList<ListService> listServicesCommandList = new List<ListService>();

        /// <summary>
        /// FIFO of sites still to crawl, locked on the list itself. Duplicates are not filtered, so
        /// a configuration added twice is crawled twice.
        /// </summary>
        private readonly LinkedList<SiteConfiguration> sitesToCrawl = new LinkedList<SiteConfiguration>();

        /// <summary>
        /// Null until InitializeCrawlerThread runs and null again after CloseCrawlerThread. Each of
        /// those methods throws when called in the wrong state, so calls to them must alternate.
        /// </summary>
        private Thread crawlerThread;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both collaborators are required. The folder manager is created here, and no thread
        /// starts until Init is called.
        /// </summary>
        public Crawler(ConfigurationController configurationController, DataStoreManager dataStoreManager)
        {
            ArgumentValidator.ValidateNotNull(configurationController, "configurationController");
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");

            _configurationController = configurationController;
            _datastoreManager = dataStoreManager;
            _folderManager = new FolderStructureManager();
        }

        #endregion Constructors

        #region Events

        public event EventHandler CrawlStarted;

        public event EventHandler CrawlCompleted;

        #endregion Events

        #region Properties

        /// <summary>
        /// The same instance for the crawler's whole lifetime; crawls, edits and refreshes all
        /// update this tree.
        /// </summary>
        public FolderStructureManager FolderManager
        {
            get
            {
                return _folderManager;
            }
        }

        #endregion Properties


        #region Methods

        #region Instance

        /// <summary>
        /// call this sub right after it's created
        /// </summary>
        public void Init()
        {
            // Start the timer thread that polls whether threads should be started
            InitializeCrawlerThread();

            // The handlers are attached only after the thread has started, so configuration
            // changes raised earlier are not seen. Dispose detaches these same two handlers.
            // Calling Init a second time throws from InitializeCrawlerThread.
            _configurationController.ConfigurationChanged += new EventHandler<ConfigurationChangedEventArgs>(HandleSiteConfigurationChanged);
            _folderManager.FolderStructureChanged += new EventHandler(_folderManager_FolderStructureChanged);
        }

        /// <summary>
        /// Crawl all sites in current configuration
        /// </summary>
        public void CrawlSites()
        {
            // Only wakes the thread; the woken pass refills the queue with every configured site
            // if the queue is empty. While a pass is running this does nothing, and the sites wait
            // for the next pass.
            HandleCrawlNow();
        }

        /// <summary>
        /// Queues one site and wakes the thread when it is idle. If a pass is running, the site is
        /// only appended; that pass takes it if its inner loop has not yet found the queue empty,
        /// and otherwise it waits for the next pass. A pass woken here finds the queue non-empty,
        /// so it crawls only the queued sites instead of refilling with all configured ones.
        /// </summary>
        public void CrawlSite(SiteConfiguration siteConfiguration)
        {
            lock (_syncRoot)
            {
                if (_isCrawling)
                {
                    lock (sitesToCrawl)
                    {
                        sitesToCrawl.AddLast(siteConfiguration);
                    }

                    return;
                }
            }

            lock (sitesToCrawl)
            {
                sitesToCrawl.AddLast(siteConfiguration);
            }

            HandleCrawlNow();
        }

        /// <summary>
        /// Loads every SharePoint item and keeps those whose root site URL equals siteUrl by
        /// ordinal, case-sensitive string equality, then deletes them in one call. An unknown URL
        /// leads to deleting an empty list.
        /// </summary>
        public void DeleteItemsBySite(string siteUrl)
        {
            IList<Item> toDeletes = _datastoreManager.Item.GetItems(ITEM_SOURCE, null, (string)null);
            IList<Item> toRealDeletes = new List<Item>();
            foreach (Item i in toDeletes)
            {
                if (i.GetRootSiteUrl() == siteUrl)
                    toRealDeletes.Add(i);
            }
            _datastoreManager.Item.DeleteItems(toRealDeletes);
        }

        /// <summary>
        /// Stops and joins the crawler thread first, so no crawl is running while the handlers are
        /// detached. Removing a newly built delegate works because delegates compare equal by
        /// target and method. Calling this without Init throws from CloseCrawlerThread.
        /// </summary>
        public void Dispose()
        {
            CloseCrawlerThread();

            _configurationController.ConfigurationChanged -= new EventHandler<ConfigurationChangedEventArgs>(HandleSiteConfigurationChanged);
            _folderManager.FolderStructureChanged -= new EventHandler(_folderManager_FolderStructureChanged);
        }
        #endregion Instance

        #region Create/Rename/Delete/Add/Update/Delete Item Pararrels

        #region Folder

        /// <summary>
        /// Creates new folder
        /// </summary>
        /// <param name="entity">Parent entity</param>
        /// <param name="folderName">Folder Name</param>
        /// <param name="type">Type of folder (share point library or normal folder depends)</param>
        /// <returns>True if process finishes succesfully</returns>
        public bool CreateFolder(SharePointEntity entity, string folderName, SharePointFolderType type)
        {
            // A site parent gets a new document library of the given type; any other entity gets a
            // plain folder inside its enclosing library. The folder manager is updated only after
            // the server reports success. Every failure, whether thrown or returned, ends as false
            // once the counter has been restored.
            SiteConfiguration currentConfiguration = _configurationController.GetSiteConfiguration(entity.RootSiteUrl);

            bool createSuccessfully = true;

            // stop any web service command going on at current
            StopWebServiceCommands();

            if (entity is SharePointSite)
            {
                try
                {
                    SharePointDocumentLibrary newLibrary = SharePointApi.CreateDocumentLibrary(entity.Path, entity.Path.GetWebServiceCredentials(currentConfiguration), folderName, null, type);
                    if (newLibrary == null)
                    {
                        createSuccessfully = false;
                    }
                    else
                    {
                        newLibrary.RootSiteUrl = entity.RootSiteUrl;
                        newLibrary.Parent = entity;
                        _folderManager.AddDocumentLibrary(entity as SharePointSite, newLibrary);
                    }
                }
                catch (Exception ex)
                {
                    createSuccessfully = false;
                    logger.Error("Failed to create folder", ex);
                }
            }
            else
            {
                try
                {
                    SharePointSite parentSite = entity.GetSite();
                    SharePointDocumentLibrary parentLibrary = entity.GetDocumentLibrary();

                    if (parentSite != null && parentLibrary != null)
                    {
                        // The parent folder is addressed by the part of its normalised path from
                        // the first slash onward. A path with no slash makes GetRelativepath
                        // throw, and the catch below turns that into false.
                        string parentFolderId = GetRelativepath(entity.Path);

                        logger.DebugFormat("Parent Site: {0} | Library: {1} | Folder: {2}", parentSite.Path, parentLibrary.Name, parentFolderId);

                        string newFolderId = string.Empty;
                        // On success newFolderId holds the server's id for the new folder, and
                        // that id is given to the node added to the tree.
                        if (SharePointApi.CreateFolder(parentSite.Path, parentSite.Path.GetWebServiceCredentials(currentConfiguration), parentLibrary.Id, parentFolderId, folderName, out newFolderId))
                        {
                            _folderManager.AddFolder(entity, folderName, newFolderId);
                        }
                        else
                        {
                            createSuccessfully = false;
                        }
                    }
                    else
                    {
                        if (parentSite == null && parentLibrary == null)
                        {
                            logger.Error("Failed to get parent site and library information");
                        }
                        else if (parentSite == null)
                        {
                            logger.Error("Failed to get parent site information");
                        }
                        else if (parentLibrary == null)
                        {
                            logger.Error("Failed to get parent library information");
                        }
                        createSuccessfully = false;
                    }
                }
                catch (Exception ex)
                {
                    createSuccessfully = false;
                    logger.Error("Creating folder failed", ex);
                }
            }

            // This line is reached on every path, because each branch catches its own exceptions.
            // That keeps the counter balanced with the Stop above.
            RestartWebServiceCommands();

            return createSuccessfully;
        }

        /// <summary>
        /// Created new folder under entity
        /// </summary>
        /// <param name="rootSiteUrl">Root site url</param>
        /// <param name="entityUrl">Parent entity url</param>
        /// <param name="folderName">Folder name</param>
        /// <returns>True if process finishes succesfully</returns>
        public bool CreateFolder(string rootSiteUrl, string entityUrl, string folderName)
        {
            SharePointEntity entity = null;
            // The lookup runs under its own Stop/Restart pair, which is undone before the nested
            // CreateFolder raises the counter again, so the counter ends at its earlier value. A
            // failed lookup or a missing entity yields false. A found entity always gets a normal
            // folder, never a library.
            StopWebServiceCommands();

            try
            {
                entity = _folderManager.FindDocumentLibraryOrFolder(rootSiteUrl, entityUrl);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to get folder information: " + entityUrl, ex);
            }
            finally
            {
                RestartWebServiceCommands();
            }

            if (entity == null)
                return false;

            return CreateFolder(entity, folderName, SharePointFolderType.NormalFolder);
        }

        /// <summary>
        /// Renames the folder
        /// </summary>
        /// <param name="entity">Entity</param>
        /// <param name="parentSite">Parent site</param>
        /// <param name="oldName">Old name</param>
        /// <param name="name">New name</param>
        /// <returns>True if process finishes succesfully</returns>
        public bool RenameFolder(SharePointEntity entity, SharePointSite parentSite, string oldName, string name)
        {
            // A library is renamed through the given parent site and swapped in the folder
            // manager. A folder is renamed in its library, then in the tree, and then every stored
            // item below its old path is rewritten. The parentSite argument is used only for
            // libraries; folders reach their site through GetSite.
            SiteConfiguration currentConfiguration = _configurationController.GetSiteConfiguration(entity.RootSiteUrl);

            bool renamedSuccessfully = true;

            // stop any web service command going on at current
            StopWebServiceCommands();

            if (entity is SharePointDocumentLibrary)
            {
                string url = parentSite.Path;
                try
                {
                    SharePointDocumentLibrary newLibrary = SharePointApi.RenameDocumentLibrary(url, url.GetWebServiceCredentials(currentConfiguration), oldName, name);
                    if (newLibrary == null)
                    {
                        renamedSuccessfully = false;
                    }
                    else
                    {
                        newLibrary.RootSiteUrl = entity.RootSiteUrl;
                        _folderManager.RenameDocumentLibrary(parentSite, entity as SharePointDocumentLibrary, newLibrary);
                    }
                }
                catch (Exception ex)
                {
                    renamedSuccessfully = false;
                    logger.Error("Failed to rename library", ex);
                }
            }
            else
            {
                try
                {
                    SharePointSite parentSite2 = entity.GetSite();
                    SharePointDocumentLibrary parentLibrary = entity.GetDocumentLibrary();

                    if (parentSite2 != null && parentLibrary != null)
                    {
                        // Captured before the tree rename, because it is the prefix used to find
                        // and rewrite the stored items.
                        string oldPath = entity.Path;
                        if (SharePointApi.RenameFolder(parentSite2.Path, parentSite2.Path.GetWebServiceCredentials(currentConfiguration), parentLibrary.Id, entity.Path, name, (entity as SharePointFolder).Id))
                        {
                            SharePointFolder newFolder = _folderManager.RenameFolder(entity, name);
                            if (newFolder != null)
                            {
                                IList<Item> oldItems = GetItemsByParent(oldPath);
                                IList<Item> newItems = new List<Item>(oldItems);

                                foreach (Item i in newItems)
                                {
                                    // GetItemsByParent returned items at any depth below the old
                                    // path. Replace swaps every occurrence of it: with old path
                                    // /s/Docs/A and new path /s/Docs/B, the id /s/Docs/A/x.doc
                                    // becomes /s/Docs/B/x.doc.
                                    i.Path = i.Path.Replace(oldPath, newFolder.Path);
                                    i.Id = i.Id.Replace(oldPath, newFolder.Path);
                                }

                                _datastoreManager.Item.DeleteItems(oldItems);
                                _datastoreManager.Item.CreateItems(newItems);
                            }
                        }
                        else
                        {
                            renamedSuccessfully = false;
                        }
                    }
                    else
                    {
                        if (parentSite2 == null && parentLibrary == null)
                        {
                            logger.Error("Failed to get parent site and library information");
                        }
                        else if (parentSite2 == null)
                        {
                            logger.Error("Failed to get parent site information");
                        }
                        else if (parentLibrary == null)
                        {
                            logger.Error("Failed to get parent library information");
                        }
                        renamedSuccessfully = false;
                    }
                }
                catch (Exception ex)
                {
                    renamedSuccessfully = false;
                    logger.Error("Failed to rename folder", ex);
                }
            }

            RestartWebServiceCommands();

            return renamedSuccessfully;
        }

        /// <summary>
        /// Delete the folder
        /// </summary>
        /// <param name="entity">Entity which will be deleted</param>
        /// <param name="parentSite">Parent site</param>
        /// <returns>True if process finishes succesfully</returns>
        public bool DeleteFolder(SharePointEntity entity, SharePointSite parentSite)
        {
            // Mirrors RenameFolder. A library is deleted by name through parentSite, and a folder
            // is deleted by library id, path and id through its own site. The tree is changed only
            // after the server reports success.
            SiteConfiguration currentConfiguration = _configurationController.GetSiteConfiguration(entity.RootSiteUrl);

            bool deletedSuccessfully = true;

            // stop any web service command going on at current
            StopWebServiceCommands();

            if (entity is SharePointDocumentLibrary)
            {
                string url = parentSite.Path;
                try
                {
                    if (!SharePointApi.DeleteDocumentLibrary(url, url.GetWebServiceCredentials(currentConfiguration), (entity as SharePointDocumentLibrary).Name))
                    {
                        deletedSuccessfully = false;
                    }
                    else
                    {
                        _folderManager.DeleteDocumentLibrary(parentSite, entity as SharePointDocumentLibrary);
                    }
                }
                catch (Exception ex)
                {
                    deletedSuccessfully = false;
                    logger.Error("Failed to delete library", ex);
                }
            }
            else
            {
                try
                {
                    SharePointSite parentSite2 = entity.GetSite();
                    SharePointDocumentLibrary parentLibrary = entity.GetDocumentLibrary();

                    if (parentSite2 != null && parentLibrary != null)
                    {
                        if (SharePointApi.DeleteFolder(parentSite2.Path, parentSite2.Path.GetWebServiceCredentials(currentConfiguration), parentLibrary.Id, entity.Path, (entity as SharePointFolder).Id))
                        {
                            _folderManager.DeleteFolder(entity as SharePointFolder);
                        }
                        else
                        {
                            deletedSuccessfully = false;
                        }
                    }
                    else
                    {
                        if (parentSite2 == null && parentLibrary == null)
                        {
                            logger.Error("Failed to get parent site and library information");
                        }
                        else if (parentSite2 == null)
                        {
                            logger.Error("Failed to get parent site information");
                        }
                        else if (parentLibrary == null)
                        {
                            logger.Error("Failed to get parent library information");
                        }
                        deletedSuccessfully = false;
                    }
                }
                catch (Exception ex)
                {
                    deletedSuccessfully = false;
                    logger.Error("Failed to delete folder", ex);
                }
            }

            // All subitems will be deleted from database if delete is successfull
            if (deletedSuccessfully)
            {
                try
                {
                    // Items are matched by the id prefix entity.Path plus a slash, so files in
                    // nested subfolders are removed too. A failure here is only logged and does
                    // not change the true result.
                    IList<Item> items = GetItemsByParent(entity.Path);

                    _datastoreManager.Item.DeleteItems(items);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to delete sub items", ex);
                }
            }

            RestartWebServiceCommands();

            return deletedSuccessfully;
        }
        #endregion Folder

        #region File
        /// <summary>
        /// Renames file
        /// </summary>
        /// <param name="item">Item which will be renamed</param>
        /// <param name="newName">New name</param>
        /// <returns>True if process finishes succesfully</returns>
        public bool RenameFile(Item item, string newName)
        {
            // The entity found is the item's parent container, looked up by item.Path, and it
            // supplies the site and library. A null configuration or a missing entity throws
            // inside the try and ends as false. The server receives the new name without its
            // extension.
            SiteConfiguration currentConfiguration = _configurationController.GetSiteConfiguration(item.GetRootSiteUrl());

            bool renamedSuccessfully = true;
            StopWebServiceCommands();

            try
            {
                SharePointEntity entity = _folderManager.FindDocumentLibraryOrFolder(currentConfiguration.SiteUrl, item.Path);

                SharePointSite parentSite = entity.GetSite();
                SharePointDocumentLibrary parentLibrary = entity.GetDocumentLibrary();

                if (parentSite != null && parentLibrary != null)
                {
                    if (SharePointApi.RenameFile(parentSite.Path, parentSite.Path.GetWebServiceCredentials(currentConfiguration), parentLibrary.Id, item.Id, FileUtility.RemoveFileExtension(newName), item.GetExtraInformation()))
                    {
                        Item newItem = item.GetShallowCopy();
                        newItem.Description = newName;
                        // The id keeps everything up to and including its last slash:
                        // /s/Docs/a.txt renamed to b.txt becomes /s/Docs/b.txt. An id without a
                        // slash becomes just the new name, because LastIndexOf gives -1 and the
                        // prefix is empty. The date is the local time of the rename.
                        newItem.Id = item.Id.Substring(0, item.Id.LastIndexOf("/") + 1) + newName;
                        newItem.Date = DateTime.Now;

                        _datastoreManager.Item.DeleteItem(item);
                        _datastoreManager.Item.CreateItem(newItem);
                    }
                    else
                    {
                        renamedSuccessfully = false;
                    }
                }
                else
                {
                    if (parentSite == null && parentLibrary == null)
                    {
                        logger.Error("Failed to get parent site and library information");
                    }
                    else if (parentSite == null)
                    {
                        logger.Error("Failed to get parent site information");
                    }
                    else if (parentLibrary == null)
                    {
                        logger.Error("Failed to get parent library information");
                    }
                    renamedSuccessfully = false;
                }
            }
            catch (Exception ex)
            {
                renamedSuccessfully = false;
                logger.Error("Failed to rename item", ex);
            }
            finally
            {
                RestartWebServiceCommands();
            }

            return renamedSuccessfully;
        }
        /// <summary>
        /// Adds new file to indexing system
        /// </summary>
        /// <param name="item">Item to be added</param>
        public void AddFile(Item item)
        {
            // Only writes the item to the local store; nothing is sent to the server. Store errors
            // are logged and not rethrown, so the caller gets no sign of failure.
            StopWebServiceCommands();

            try
            {
                _datastoreManager.Item.CreateItem(item);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to add item", ex);
            }
            finally
            {
                RestartWebServiceCommands();
            }
        }

        /// <summary>
        /// Deletes the file
        /// </summary>
        /// <param name="item">Item to be deleted</param>
        /// <returns>True if process finishes succesfully</returns>
        public bool DeleteFile(Item item)
        {
            // Uses the same lookup as RenameFile. The stored item is removed only after the server
            // confirms the deletion.
            SiteConfiguration currentConfiguration = _configurationController.GetSiteConfiguration(item.GetRootSiteUrl());

            bool deletedSuccessfully = true;
            StopWebServiceCommands();

            try
            {
                SharePointEntity entity = _folderManager.FindDocumentLibraryOrFolder(currentConfiguration.SiteUrl, item.Path);

                SharePointSite parentSite = entity.GetSite();
                SharePointDocumentLibrary parentLibrary = entity.GetDocumentLibrary();

                if (parentSite != null && parentLibrary != null)
                {
                    if (SharePointApi.DeleteFile(parentSite.Path, parentSite.Path.GetWebServiceCredentials(currentConfiguration), parentLibrary.Id, item.Id, item.GetExtraInformation()))
                    {
                        _datastoreManager.Item.DeleteItem(item);
                    }
                    else
                    {
                        deletedSuccessfully = false;
                    }
                }
                else
                {
                    if (parentSite == null && parentLibrary == null)
                    {
                        logger.Error("Failed to get parent site and library information");
                    }
                    else if (parentSite == null)
                    {
                        logger.Error("Failed to get parent site information");
                    }
                    else if (parentLibrary == null)
                    {
                        logger.Error("Failed to get parent library information");
                    }
                    deletedSuccessfully = false;
                }
            }
            catch (Exception ex)
            {
                // When the item's site is no longer configured, GetSiteConfiguration returned null
                // and currentConfiguration.SiteUrl threw. The item is then removed locally without
                // any server call and reported as deleted. Any other failure returns false.
                if (currentConfiguration == null)
                {
                    _datastoreManager.Item.DeleteItem(item);
                    deletedSuccessfully = true;
                }
                else
                {
                    deletedSuccessfully = false;
                    logger.Error("Failed to delete item", ex);
                }
            }
            finally
            {
                RestartWebServiceCommands();
            }

            return deletedSuccessfully;
        }

        #endregion File

        #endregion Create/Rename/Delete/Add/Update/Delete Item Pararrels

        #region Refresh
        /// <summary>
        /// This function refreshes the document library or folder (use it wisely)
        /// </summary>
        /// <param name="entity"></param>
        public void RefreshFolder(SharePointEntity entity)
        {
            // Only libraries and folders are refreshed; any other entity returns at once. The work
            // runs on a new thread, so this method returns before the refresh ends, and refresh
            // errors are only logged.
            if (!(entity is SharePointDocumentLibrary) && !(entity is SharePointFolder))
                return;

            Thread thread = new Thread(delegate()
            {
                logger.DebugFormat("Refresh entity type: {0} on path: {1}", entity.GetType().Name, entity.Path);

                try
                {
                    SiteConfiguration currentConfiguration = _configurationController.GetSiteConfiguration(entity.RootSiteUrl);

                    SharePointEntity parentEntity = entity.Parent;
                    // Walks up the Parent chain to the nearest SharePointSite, whose URL the list
                    // services are built from. An entity with no site above it ends the refresh
                    // quietly.
                    while (!(parentEntity is SharePointSite) && parentEntity != null)
                        parentEntity = parentEntity.Parent;
                    if (parentEntity == null)
                        return;

                    logger.DebugFormat("Root site: {0}", parentEntity.Path);

                    Lists listService = parentEntity.Path.GetWebServiceCredentials(currentConfiguration);
                    listService.Url = string.Format("{0}/_vti_bin/Lists.asmx", parentEntity.Path);
                    // Registering these proxies lets StopWebServiceCommands and CloseCrawlerThread
                    // abort this refresh's web calls as well.
                    listCommandList.Add(listService);
                    ListService list2Service = parentEntity.Path.GetWebServiceCredentials2(currentConfiguration);
                    listServicesCommandList.Add(list2Service);

                    //This function will only refresh a document library or folder
                    //crawl only ONE folder or library
                    IList<Item> results = new List<Item>();

                    // Since it refreshes only this folder or document library, it should not be recursive for this subfolders
                    if (entity is SharePointDocumentLibrary)
                    {
                        SharePointDocumentLibrary originalEntity = entity as SharePointDocumentLibrary;
                        // A detached copy with an empty folder list is crawled, so folders found
                        // during the crawl are not added to the library held in the tree. Only the
                        // item store is updated from the results.
                        SharePointDocumentLibrary newEntity = new SharePointDocumentLibrary()
                        {
                            Id = originalEntity.Id,
                            Folders = new List<SharePointFolder>(),
                            Name = originalEntity.Name,
                            Path = originalEntity.Path,
                            RootSiteUrl = originalEntity.RootSiteUrl
                        };

                        // With isRecursive false, folders at the library's top level are recorded
                        // but not entered, so the results hold only that level's files.
                        crawlDocumentLibrary(
                            entity.RootSiteUrl,
                            parentEntity.Path,
                            listService,
                            list2Service,
                            newEntity,
                            results, false);
                    }
                    else
                    {
                        SharePointFolder originalEntity = entity as SharePointFolder;
                        SharePointFolder newFolder = new SharePointFolder()
                        {
                            Path = originalEntity.Path,
                            ChildFolders = new List<SharePointFolder>(),
                            FullName = originalEntity.FullName,
                            Id = originalEntity.Id,
                            Name = originalEntity.Name,
                            RootSiteUrl = originalEntity.RootSiteUrl
                        };

                        SharePointEntity parentDocumentLibrary = entity.Parent;
                        // The library id and name come from the nearest library above the folder.
                        // Without one, the refresh stops.
                        while (parentDocumentLibrary != null && !(parentDocumentLibrary is SharePointDocumentLibrary))
                            parentDocumentLibrary = parentDocumentLibrary.Parent;

                        if (parentDocumentLibrary == null)
                            return;

                        SharePointDocumentLibrary parentLibrary = parentDocumentLibrary as SharePointDocumentLibrary;

                        logger.DebugFormat("Expand folder: {0} in library: {1}", newFolder.Id, parentLibrary.Path);
                        // With depth 1 and isRecursive false, only this folder's rows are read.
                        // CrawlFolder applies its counter check only to recursive calls, so a
                        // running edit does not cut this crawl short.
                        CrawlFolder(
                            entity.RootSiteUrl,
                            parentEntity.Path,
                            parentLibrary.Id,
                            parentLibrary.Name,
                            newFolder,
                            listService,
                            list2Service,
                            results,
                            false,
                            1);
                    }

                    // Crawled items store their parent container's path as Path, so an exact Path
                    // match selects the entity's direct files. These are replaced by the fresh
                    // results, and items in deeper folders are left as they are.
                    IList<Item> currentItems = GetItemBySource(entity.Path);
                    logger.DebugFormat("Current children: {0} | New children: {1}", currentItems.Count, results.Count);
                    _datastoreManager.Item.DeleteItems(currentItems);
                    _datastoreManager.Item.CreateItems(results);
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to refresh entity on folders", ex);
                }
                finally
                {
                    logger.DebugFormat("Refresh entity type: {0} on path: {1}", entity.GetType().Name, entity.Path);
                }
            });
            thread.Start();
        }
        #endregion Refresh


        /// <summary>
        /// Raised on the crawler thread at the start of every pass, so handlers run there and not
        /// on the caller's thread. The null check skips the call when there are no subscribers.
        /// </summary>
        protected virtual void OnCrawlStarted(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (CrawlStarted != null)
            {
                CrawlStarted(this, e);
            }
        }

        /// <summary>
        /// Raised on the crawler thread after each pass, whether the pass succeeded or failed,
        /// unless the thread is closing.
        /// </summary>
        protected virtual void OnCrawlCompleted(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (CrawlCompleted != null)
            {
                CrawlCompleted(this, e);
            }
        }

        /// <summary>
        /// Matches SharePoint items whose Id starts with parent plus a slash, at any depth. The
        /// trailing slash keeps siblings apart: /s/Docs/F matches /s/Docs/F/a.doc and
        /// /s/Docs/F/Sub/b.doc but not /s/Docs/F2/c.doc.
        /// </summary>
        private IList<Item> GetItemsByParent(string parent)
        {
            ISearchQuery sourceQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE);
            ISearchQuery parentQuery = new SimpleSearchQuery(ItemProperty.Id, ComparisonType.Like, SimpleSearchQuery.EscapeLikeValue(parent + "/") + "%");
            ISearchQuery compositeQuery = new CompositeSearchQuery(CompositionType.And, sourceQuery, parentQuery);

            IList<Item> compositeItems = _datastoreManager.Item.GetItems(compositeQuery);
            logger.DebugFormat("Found: {1} with parent {0}", parent, compositeItems.Count);

            return compositeItems;
        }

        /// <summary>
        /// Matches SharePoint items whose Path equals the argument exactly. Crawled items store
        /// their parent container's path there, so the result holds only direct children.
        /// </summary>
        private IList<Item> GetItemBySource(string parent)
        {
            ISearchQuery sourceQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE);
            ISearchQuery parentQuery = new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Equal, parent);
            ISearchQuery compositeQuery = new CompositeSearchQuery(CompositionType.And, sourceQuery, parentQuery);

            IList<Item> compositeItems = _datastoreManager.Item.GetItems(compositeQuery);
            logger.DebugFormat("Found: {1} with parent {0}", parent, compositeItems.Count);

            return compositeItems;
        }
        #region Start/Stop Methods


        /// <summary>
        /// Stops any web service commands going on
        /// In general, this is used in folder removing/adding/renaming
        /// </summary>
        private void StopWebServiceCommands()
        {
            // A counter, rather than a flag, lets edits overlap: each Stop adds one, each Restart
            // removes one, and crawling stays blocked until the value is back to zero. Aborting
            // the registered proxies makes a blocked crawl call fail at once; the crawl loop then
            // sees the counter and re-queues its site.
            lock (_syncRootWsCommand)
            {
                _interruptWSCommand++;
                logger.DebugFormat("Stopping web service commands: {0}", _interruptWSCommand);
            }

            CloseOngoingWebServiceCommands();
        }

        /// <summary>
        /// Only lowers the counter and does not wake the thread. A site re-queued by an interrupted
        /// pass therefore waits for the ten-minute wake-up or for a CrawlSites or CrawlSite call.
        /// </summary>
        private void RestartWebServiceCommands()
        {
            lock (_syncRootWsCommand)
            {
                _interruptWSCommand--;
                logger.DebugFormat("Restarting web service commands: {0}", _interruptWSCommand);
            }
        }

        /// <summary>
        /// Interrupt ends the ten-minute Sleep. If the thread has not reached Sleep yet, the
        /// interrupt stays pending and ends the next Sleep at once. Nothing is done while a pass
        /// runs, which keeps a ThreadInterruptedException from being raised in the middle of a
        /// crawl.
        /// </summary>
        private void HandleCrawlNow()
        {
            lock (_syncRoot)
            {
                if (!_isCrawling)
                {
                    crawlerThread.Interrupt();
                }
            }
        }

        /// <summary>
        /// Reads the counter under its lock. Any positive value means at least one edit is in
        /// progress.
        /// </summary>
        private bool _isWebServiceCommandsStopped()
        {
            bool ret;
            lock (_syncRootWsCommand)
            {
                ret = _interruptWSCommand > 0;
            }
            return ret;
        }

        /// <summary>
        /// Aborts each registered Webs and Lists proxy and disposes each ListService, ignoring any
        /// error from them. All three lists are then emptied, so later crawls start with fresh
        /// registrations.
        /// </summary>
        private void CloseOngoingWebServiceCommands()
        {
            foreach (Webs webService in webCommandList)
            {
                try
                {
                    webService.Abort();
                }
                catch { }
            }

            foreach (Lists listService in listCommandList)
            {
                try
                {
                    listService.Abort();
                }
                catch { }
            }

            foreach (ListService listService in listServicesCommandList)
            {
                try
                {
                    listService.Dispose();
                }
                catch { }
            }

            webCommandList.Clear();
            listCommandList.Clear();
            listServicesCommandList.Clear();
        }

        #region Crawler Thread Procs

        /// <summary>
        /// Builds and starts the single crawl thread, and throws if one already exists, so it can
        /// only follow construction or CloseCrawlerThread. The thread restores the saved tree once,
        /// then repeats its cycle: fill the queue, crawl sites one at a time, raise the events,
        /// sleep.
        /// </summary>
        private void InitializeCrawlerThread()
        {
            if (crawlerThread != null)
                throw new InvalidOperationException("Crawler thread was already initialized");

            crawlerThread = new Thread(delegate()
                {

                    lock (_syncRoot)
                    {
                        // Marked as crawling from the start, so requests that arrive while the
                        // saved tree loads only queue their site.
                        _isCrawling = true;
                    }

                    IList<SharePointSite> crawledSites = null;
                    try
                    {
                        // Saved sites are kept only if their root URL still has a configuration,
                        // so sites removed while the program was closed do not return to the tree.
                        // If reading or casting fails after the list was created, the sites
                        // gathered so far, possibly none, are still set.
                        if (_datastoreManager.UserData.IsUserDataStored(CRAWLED_SITES_KEY))
                        {
                            crawledSites = new List<SharePointSite>();
                            foreach (SharePointSite site in (IList<SharePointSite>)_datastoreManager.UserData.GetUserData(CRAWLED_SITES_KEY))
                            {
                                if (_configurationController.GetSiteConfiguration(site.RootSiteUrl) != null)
                                    crawledSites.Add(site);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Failed to get configured sites", ex);
                    }

                    if (crawledSites != null)
                        _folderManager.SetAllSites(crawledSites);

                    while (!_closeThread)
                    {
                        try
                        {
                            lock (_syncRoot)
                            {
                                _isCrawling = true;
                            }

                            lock (sitesToCrawl)
                            {
                                // The full refill happens only when the queue is empty and no edit
                                // is running. Sites left by CrawlSite or by an interrupted pass
                                // are crawled alone. While an edit runs, the inner loop is skipped
                                // as well, so the pass only raises its two events.
                                if (!_isWebServiceCommandsStopped() && sitesToCrawl.Count == 0)
                                {
                                    lock (_configurationController.SitesConfiguration.Sites)
                                    {
                                        foreach (SiteConfiguration siteConfiguration in _configurationController.SitesConfiguration.Sites)
                                        {
                                            sitesToCrawl.AddLast(siteConfiguration);
                                        }
                                    }
                                }
                            }

                            OnCrawlStarted(EventArgs.Empty);

                            while (!_isWebServiceCommandsStopped() && !_closeThread)
                            {
                                SiteConfiguration currentSiteConfiguration = null;

                                lock (sitesToCrawl)
                                {
                                    if (sitesToCrawl.Count > 0)
                                    {
                                        currentSiteConfiguration = sitesToCrawl.First.Value;
                                        sitesToCrawl.RemoveFirst();
                                    }
                                }

                                if (currentSiteConfiguration == null)
                                    break;

                                try
                                {
                                    bool handleConfigurationChange = false;

                                    // A site without credentials halts the pass on a modal prompt.
                                    // Accepting the prompt and saving the edit lets the crawl
                                    // continue; cancelling, or an edit that returns false, deletes
                                    // the site's configuration instead of crawling it.
                                    if (!currentSiteConfiguration.HasCredentials())
                                    {
                                        if (DialogResult.OK == MessageBox.Show("At the site " + currentSiteConfiguration.SiteUrl + " not any user name or password exist. Do you want to enter now?", "Missing Credentials", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)
                                            && _configurationController.EditSiteConfiguration(currentSiteConfiguration))
                                        {
                                            handleConfigurationChange = true;
                                        }
                                        else
                                        {
                                            _configurationController.DeleteSiteConfiguration(currentSiteConfiguration.SiteUrl);
                                        }
                                    }
                                    else
                                    {
                                        handleConfigurationChange = true;
                                    }

                                    if (handleConfigurationChange)
                                    {
                                        logger.DebugFormat("Crawling sites at {0}", currentSiteConfiguration.SiteUrl);

                                        // crawlWebsAt replaces the site's stored items itself
                                        // unless it was stopped. The returned tree is committed
                                        // below only if no edit or shutdown began meanwhile,
                                        // because an interrupted crawl returns a partial tree or
                                        // null.
                                        SharePointSite rootSite = crawlWebsAt(currentSiteConfiguration.SiteUrl, currentSiteConfiguration, currentSiteConfiguration.HideSubSites);

                                        logger.DebugFormat("Crawling completed for {0}", currentSiteConfiguration.SiteUrl);

                                        // if is only interrupted for manual crawling then commit changes to folder structure
                                        if (!_isWebServiceCommandsStopped() && !_closeThread)
                                        {
                                            if (rootSite != null)
                                                _folderManager.UpdateOrAddSite(rootSite);
                                        }
                                    }
                                }
                                catch (SoapException ex)
                                {
                                    // The Detail XML is logged as empty when Detail is null. After
                                    // either catch the loop moves on to the next site.
                                    logger.Error(string.Format("Failed to crawl uncaughted SoapException. currentSiteConfiguration = \r\n{0}\r\nSoapException Detail=\"{1}\"\r\nSoapException Message=\"{2}\"\r\nSoapException Code=\"{3}\"\r\n", currentSiteConfiguration.SiteUrl, ex.Detail == null ? string.Empty : ex.Detail.OuterXml, ex.Message, ex.Code), ex);
                                }
                                catch (Exception ex)
                                {
                                    logger.Error("Failed to crawl sites at " + currentSiteConfiguration.SiteUrl, ex);
                                }
                                finally
                                {
                                    // This site's proxies are dropped from the registries whether
                                    // its crawl finished, failed or was aborted.
                                    webCommandList.Clear();
                                    listCommandList.Clear();
                                    listServicesCommandList.Clear();

                                    // revert the site configuration
                                    if (_isWebServiceCommandsStopped())
                                    {
                                        lock (_configurationController.SitesConfiguration.Sites)
                                        {
                                            // The site is re-queued only if it is still
                                            // configured, so a site removed during the interrupted
                                            // crawl is not crawled again. It goes to the back of
                                            // the queue.
                                            if (_configurationController.SitesConfiguration.Sites.Contains(currentSiteConfiguration))
                                            {
                                                lock (sitesToCrawl)
                                                {
                                                    sitesToCrawl.AddLast(currentSiteConfiguration);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors outside a single site's crawl, such as those from the refill
                            // or from event handlers, end the pass. The thread still sleeps and
                            // tries again.
                            logger.Error("Failed to crawl sites", ex);
                        }
                        finally
                        {
                            lock (_syncRoot)
                            {
                                _isCrawling = false;
                            }

                            if (!_closeThread)
                                OnCrawlCompleted(EventArgs.Empty);
                        }

                        if (!_closeThread)
                        {
                            try
                            {
                                // An interrupt from HandleCrawlNow or CloseCrawlerThread ends the
                                // wait early. The exception is swallowed, and the loop checks
                                // _closeThread again.
                                Thread.Sleep(600000); // 10 minutes
                            }
                            catch (ThreadInterruptedException)
                            {

                            }
                        }
                    } // END_OF_WHILE
                });

            crawlerThread.Start();
        }

        /// <summary>
        /// The order matters. The flag is set first so every loop will exit, the proxies are
        /// aborted so a blocked web call returns, and Interrupt ends a Sleep; only after that can
        /// Join return without waiting out a call or the ten-minute sleep. Resetting the field and
        /// the flag afterwards lets InitializeCrawlerThread start a fresh thread.
        /// </summary>
        private void CloseCrawlerThread()
        {
            if (crawlerThread == null)
                throw new InvalidOperationException("Crawler thread is not initialized");

            lock (_syncRoot)
            {
                _closeThread = true;
            }

            CloseOngoingWebServiceCommands();

            try
            {
                crawlerThread.Interrupt();
            }
            catch { }

            // Wait until thread exits...
            crawlerThread.Join();

            crawlerThread = null;
            _closeThread = false;
        }
        #endregion Crawler Thread Procs
        #endregion Start/Stop Methods
        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Runs on whichever thread raised the configuration event. An added site is queued through
        /// CrawlSite and the user is told. A removed site has its stored items, its tree node and
        /// its queue entry purged, and a running crawl is stopped around the purge so it cannot
        /// write the site back.
        /// </summary>
        private void HandleSiteConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
        {
            if (e.ChangeType == ConfigurationChangeType.SiteAdded)
            {
                CrawlSite(e.SiteConfiguration);
                MessageBox.Show("Crawling started in the background", "Configuration", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (e.ChangeType == ConfigurationChangeType.SiteRemoved)
            {
                bool restartCrawl = false;

                lock (_syncRoot)
                {
                    restartCrawl = _isCrawling && Thread.CurrentThread != crawlerThread;
                }

                // Only a running pass is stopped; a sleeping thread can stay, since the site is
                // removed from the queue below. When the crawler thread itself removed the site
                // (missing credentials), it is not joined from itself.
                if (restartCrawl)
                {
                    CloseCrawlerThread();
                }

                try
                {
                    DeleteItemsBySite(e.SiteConfiguration.SiteUrl);
                    _folderManager.DeleteSite(e.SiteConfiguration.SiteUrl);

                    lock (sitesToCrawl)
                    {
                        // LinkedList.Remove drops only the first entry that is equal by Equals, so
                        // a site queued twice keeps its second entry.
                        sitesToCrawl.Remove(e.SiteConfiguration);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to delete items for " + e.SiteConfiguration.SiteUrl, ex);
                }
                finally
                {
                    if (restartCrawl)
                    {
                        // The new thread reloads the saved tree and filters it against the
                        // configuration, which no longer holds the removed site.
                        InitializeCrawlerThread();
                    }
                }
            }
        }

        /// <summary>
        /// Saves the whole site list on every change, overwriting the previous value. This is what
        /// the crawler thread restores when it next starts.
        /// </summary>
        void _folderManager_FolderStructureChanged(object sender, EventArgs e)
        {
            _datastoreManager.UserData.SetUserData(CRAWLED_SITES_KEY, _folderManager.AllSites);
        }

        #endregion Event Handlers
    }
}
