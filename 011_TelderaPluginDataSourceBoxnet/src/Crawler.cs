/*
 * Keeps a local item store and a cached folder tree in step with a Box.net account, using a
 * background crawl thread and user-triggered folder and file operations. StartCrawl first restores
 * the cached root folder. It then loops: fetch the account tree, turn every file into an Item with
 * tags, and reconcile those items with the stored ones through IntegrateItems. Between passes it
 * sleeps twenty minutes, unless ForceCrawl or StopCrawl interrupts the sleep. Operations that
 * change folders first call SignalAbortAndWaitForCompletion, which cancels in-flight API calls and
 * waits until the running pass ends. Items added or deleted between passes are kept in
 * onfileCreatedItems and merged into the next full listing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using log4net;

using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Search;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Owns at most one crawl thread at a time. StartCrawl throws while thread is set, and
    /// StopCrawl throws while it is null, so starts and stops must alternate.
    /// </summary>
    public class Crawler
    {
        #region Constants

        /// <summary>
        /// User-data key for a saved root BoxnetFolder. The crawl thread reads it once at start-up
        /// and deletes it right away, and a token change deletes it as well.
        /// </summary>
        public const string CRAWLED_FOLDERS_KEY =
            "Teldera.Plugin.DataSource.Boxnet.Crawler.CrawledFolders";

        #endregion

        #region Fields

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(Crawler));

        /// <summary>
        /// The authentication controller.
        /// </summary>
        private readonly AuthenticationController authenticationController;

        /// <summary>
        /// The data store manager for this plug-in instance.
        /// </summary>
        private readonly DataStoreManager dataStoreManager;

        /// <summary>
        /// The folder structure manager.
        /// </summary>
        private readonly FolderStructureManager folderStructureManager;

        /// <summary>
        /// The object used as synchronization monitor.
        /// </summary>
        private readonly object mutex = new object();

        /// <summary>
        /// Whether the crawler is shut down or not.
        /// </summary>
        private volatile bool isShutdown;

        /// <summary>
        /// Whether the crawler is working or not.
        /// </summary>
        private volatile bool isWorking;

        /// <summary>
        /// Whether the crawler is aborted or not.
        /// </summary>
        private volatile bool isAborted;

        /// <summary>
        /// Whether there was a crawler error in the last crawl.
        /// </summary>
        private volatile bool isCrawlError;

        /// <summary>
        /// Whether a crawl has been forced or not.
        /// </summary>
        private volatile bool isCrawlingScheduled;

        /// <summary>
        /// The crawler thread.
        /// </summary>
        private Thread thread;

        /// <summary>
        /// Counts the Server timeout error occurred.
        /// </summary>
        private volatile int serverTimeoutErrorOccurred;

        /// <summary>
        /// The signal to abort Box.net API calls.
        /// </summary>
        private CallAbortSignal callAbortSignal = new CallAbortSignal();

        /// <summary>
        /// The items added or deleted since the last crawl, by file ID.
        /// </summary>
        private readonly IDictionary<long, Item> onfileCreatedItems = new Dictionary<long, Item>();

        /// <summary>
        /// The object used as synchronization monitor for the added or deleted items.
        /// </summary>
        private readonly object onfileCreatedItemsMutex = new object();

        #endregion

        #region Events

        #region CrawlStarted

        /// <summary>
        /// Backing delegate for CrawlStarted. The accessors below replace it atomically, and
        /// OnCrawlStarted invokes it from the crawl thread.
        /// </summary>
        private EventHandler crawlStarted;

        /// <summary>
        /// Occurs when the crawler started to crawl. 
        /// </summary>
        public event EventHandler CrawlStarted
        {
            // Lock-free add: combine the handler into a snapshot and publish the result only if
            // the field still holds that snapshot. If another thread swapped it in between,
            // CompareExchange returns the newer value and the loop retries from it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler initialHandler = crawlStarted;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Combine(
                        comparandHandler, value);
                    // CompareExchange returns the field's value from before the call, and that
                    // value equals comparandHandler only when the swap took place.
                    initialHandler = System.Threading.Interlocked.CompareExchange(
                        ref crawlStarted, newHandler, comparandHandler);
                } while (initialHandler != comparandHandler);
            }
            // Same retry loop as add, but with Delegate.Remove. Removing a handler that is not
            // subscribed returns the same list, so the swap succeeds and the loop ends after one
            // pass.
            remove
            {
                EventHandler initialHandler = crawlStarted;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Remove(
                        comparandHandler, value);
                    initialHandler = System.Threading.Interlocked.CompareExchange(
                        ref crawlStarted, newHandler, comparandHandler);
                } while (initialHandler != comparandHandler);
            }
        }

        #endregion

        #region CrawlCompleted

        /// <summary>
        /// Backing delegate for CrawlCompleted, kept with the same compare-and-swap accessors as
        /// crawlStarted.
        /// </summary>
        private EventHandler crawlCompleted;

        /// <summary>
        /// Occurs when the crawler completed crawling. 
        /// </summary>
        public event EventHandler CrawlCompleted
        {
            // Mirrors the CrawlStarted add accessor: the retry only ends once the combined
            // delegate replaces exactly the snapshot it was built from.
            add
            {
                EventHandler initialHandler = crawlCompleted;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Combine(
                        comparandHandler, value);
                    initialHandler = System.Threading.Interlocked.CompareExchange(
                        ref crawlCompleted, newHandler, comparandHandler);
                } while (initialHandler != comparandHandler);
            }
            // Mirrors the CrawlStarted remove accessor, retrying until the reduced delegate
            // replaces the snapshot it was built from.
            remove
            {
                EventHandler initialHandler = crawlCompleted;
                EventHandler comparandHandler;
                do
                {
                    comparandHandler = initialHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Remove(
                        comparandHandler, value);
                    initialHandler = System.Threading.Interlocked.CompareExchange(
                        ref crawlCompleted, newHandler, comparandHandler);
                } while (initialHandler != comparandHandler);
            }
        }

        #endregion

        #endregion

        #region Properties

        #region AuthenticationController

        /// <summary>
        /// Returns the controller given to the constructor. The crawler stays subscribed to its
        /// AuthTokenChanged event until Dispose.
        /// </summary>
        public AuthenticationController AuthenticationController
        {
            get
            {
                return this.authenticationController;
            }
        }
        #endregion

        #region DataStoreManager

        public DataStoreManager DataStoreManager
        {
            get
            {
                return this.dataStoreManager;
            }
        }

        #endregion

        #region LastCrawledFolder

        /// <summary>
        /// Gets the last folder that has been crawled.
        /// </summary>
        /// <value>
        /// The last folder that has been crawled.
        /// </value>
        public BoxnetFolder LastCrawledFolder
        {
            // Returns the manager's current root, which is null until a structure has been loaded
            // or crawled. DeleteFolder and CrawlFolder test it to see whether a cached tree
            // exists.
            get
            {
                return folderStructureManager.RootFolder;
            }
        }

        #endregion

        #region FolderStructureManager

        /// <summary>
        /// Gets the folder structure manager.
        /// </summary>
        /// <value>
        /// The folder structure manager.
        /// </value>
        public FolderStructureManager FolderStructureManager
        {
            get
            {
                return folderStructureManager;
            }
        }

        #endregion


        #region LastCrawlError

        /// <summary>
        /// Gets a value indicating whether there was an crawler error in the last crawl.
        /// </summary>
        /// <value>
        /// true if there was a crawler error in the last crawl; otherwise, false.
        /// </value>
        public bool LastCrawlError
        {
            // The crawl loop sets it when the token is invalid or the pass throws, and clears it
            // at the start of each pass, so it reflects only the most recent pass.
            get
            {
                return isCrawlError;
            }
        }

        #endregion

        #endregion

        #region Constructors

        #region Crawler

        /// <summary>
        /// Both arguments must be non-null. The folder structure manager is built over the same
        /// controller and store, so both share one view of the account. The crawl thread is not
        /// started here; Init starts it.
        /// </summary>
        public Crawler(AuthenticationController authenticationController,
            DataStoreManager dataStoreManager)
        {
            ArgumentValidator.ValidateNotNull(authenticationController, 
                "authenticationController");
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");

            this.authenticationController = authenticationController;
            this.dataStoreManager = dataStoreManager;
            
            folderStructureManager = new FolderStructureManager(
                this.authenticationController, this.dataStoreManager);
            // Unsubscribed in Dispose. While subscribed, every token change empties the store and
            // restarts the crawler.
            this.authenticationController.AuthTokenChanged += authenticationController_AuthTokenChanged;
        }

        #endregion

        #endregion

        #region Methods

        #region Public

        #region Init

        /// <summary>
        /// Starts the crawl thread. A second call without a stop in between throws
        /// InvalidOperationException from StartCrawl.
        /// </summary>
        public void Init()
        {
            StartCrawl();
        }

        #endregion

         #region IsChildFolder

        /// <summary>
        /// Returns true when folder2 is folder1 itself or any descendant of it, comparing Ids
        /// depth-first through SubFolders. For example, with the tree 0 -&gt; 5 -&gt; 9,
        /// IsChildFolder(0, 9) checks 0, then 5, then recurses into 5 and matches 9. Either
        /// argument being null throws.
        /// </summary>
        public bool IsChildFolder(BoxnetFolder folder1, BoxnetFolder folder2)
        {
            if (folder1.Id == folder2.Id)
            {
                return true;
            }
            foreach (BoxnetFolder folder in folder1.SubFolders)
            {
                if (folder.Id == folder2.Id)
                {
                    return true;
                }
                if (IsChildFolder(folder, folder2))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region CreateFolder

        /// <summary>
        /// Creates a new folder with the specified name in the specified <paramref name="parentFolder"/>.
        /// </summary>
        /// <param name="parentFolder">The parent folder.</param>
        /// <param name="folderName">The folder name.</param>
        public BoxnetFolder CreateFolder(BoxnetFolder parentFolder, string folderName)
        {
            // Requires a parent folder and a non-empty name, checked before the crawler is
            // disturbed.
            ArgumentValidator.ValidateNotNull(parentFolder, "parentFolder");
            ArgumentValidator.ValidateNotNullAndEmpty(folderName, "folderName");

            // abort any running crawling calls in order to not harm this new call
            SignalAbortAndWaitForCompletion();

            // Stays null when the API call fails, because the catch returns before the structure
            // manager sees it.
            BoxnetFolder createdFolder = null;
            try
            {
                createdFolder = BoxnetApi.CreateFolder(authenticationController.AuthToken.Token,
                                                        parentFolder.Id, folderName, true);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while creating folder '" + parentFolder.Name, ex);
                // isAborted must be cleared after every operation that set it. Otherwise
                // GetItemsFromFolder and GetTreeWithoutFilesPermission would keep returning early
                // in later passes. The finally also clears it on the success path.
                isAborted = false;
                return null;
            }
            finally
            {
                isAborted = false;
            }
            // Adds the folder returned by the API under parentFolder in the cached tree and
            // returns what the manager returns.
            return folderStructureManager.CreateFolder(parentFolder, createdFolder);
        }

        #endregion

        #region AddItem

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItem(Item item)
        {
            // Upserts by source, the File type and Id: creates the item when none is stored,
            // otherwise updates the stored one with the new values.
            Item storedItem = dataStoreManager.Item.GetItem(item.Source,
                ItemType.File, item.Id);
            if (storedItem == null)
            {
                dataStoreManager.Item.CreateItem(item);
            }
            else
            {
                dataStoreManager.Item.UpdateItem(storedItem, item);
            }

            lock (onfileCreatedItemsMutex)
            {
                // Also records the item for the next crawl pass, keyed by its numeric Id, so a
                // listing fetched before this call still includes it. A non-numeric Id throws
                // FormatException after the store has already been changed. A later entry for the
                // same Id replaces an earlier one.
                onfileCreatedItems[long.Parse(item.Id)] = item;
            }
        }

        #endregion

        #region DeleteFile

        /// <summary>
        /// Deletes the file with the specified ID.
        /// </summary>
        /// <param name="fileId">The file ID.</param>
        public bool DeleteFile(long fileId)
        {
            // Unlike the folder operations, this does not wait for the crawl thread first, so a
            // running pass is not cancelled.
            try
            {
                BoxnetApi.Delete(authenticationController.AuthToken.Token,
                                    Target.File, fileId);
                lock (onfileCreatedItemsMutex)
                {
                    // A null entry marks the Id as deleted, so the next ListBoxnetItems pass drops
                    // it from its listing even if the crawl fetched the file before it was
                    // deleted.
                    onfileCreatedItems[fileId] = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("An exception occurred while moving " + fileId, ex);
                // Any failure is logged and reported as false rather than thrown.
                return false;
            }
        }
        #endregion

        #region DeleteFolder

        /// <summary>
        /// Deletes the folder with the specified ID.
        /// </summary>
        /// <param name="folderId">The folder ID.</param>
        public bool DeleteFolder(long folderId)
        {
            // Cancels and waits for a running pass, so the crawl cannot rewrite the cached tree or
            // store while this folder is removed.
            SignalAbortAndWaitForCompletion();
            try
            {
                BoxnetApi.Delete(authenticationController.AuthToken.Token, Target.Folder, folderId);

                // Without a cached tree there is nothing local to clean up, and the remote delete
                // alone counts as success.
                if (LastCrawledFolder != null)
                {
                    // Looked up before DeleteFolder removes it from the manager, because
                    // FindBoxnetItems needs the intact subtree to collect the Ids of the folder
                    // and all its descendants.
                    BoxnetFolder lastCrawledFolder = GetFolder(folderId);
                    folderStructureManager.DeleteFolder(folderId);

                    IList<Item> itemsToRemove = FindBoxnetItems(lastCrawledFolder);
                    // Every removed item is marked deleted so that a listing the crawler already
                    // fetched does not create it again.
                    lock (onfileCreatedItemsMutex)
                    {
                        foreach(Item item in itemsToRemove)
                        {
                            onfileCreatedItems[long.Parse(item.Id)] = null;
                        }
                    }
                    
                    // Deletes the stored items of the whole subtree, not only the folder's direct
                    // files.
                    dataStoreManager.Item.DeleteItems(itemsToRemove);
                    log.Debug("For now all links in tags to folder " + folderId + " and its subfolders have been removed");
                }
                isAborted = false;
                return true;
            }
            catch (Exception ex)
            {
                log.Error("An exception occurred while moving " + folderId, ex);
                isAborted = false;
                return false;
            }
        }
        #endregion

        #region MoveFolder

        /// <summary>
        /// Moves the folder remotely first. An API failure is logged and rethrown and leaves the
        /// cache and store untouched. On success the stored paths that begin with the old full path
        /// are rewritten to the path computed after the structure manager has moved the folder.
        /// </summary>
        public void MoveFolder(BoxnetFolder folder,
            BoxnetFolder destinationFolder)
        {
            SignalAbortAndWaitForCompletion();
            try
            {
                BoxnetApi.Move(authenticationController.AuthToken.Token,
                                Target.Folder, folder.Id, destinationFolder.Id);
            }
            catch (Exception ex)
            {
                log.Error("MoveFolder.Exception: ", ex);
                isAborted = false;
                throw;
            }
            finally
            {
                isAborted = false;
            }
            BoxnetFolder beforeMoveFolder = GetFolder(folder.Id);
            // Read before folderStructureManager.MoveFolder so the prefix to replace is still the
            // old location.
            String oldFullPath = folder.GetFullPath();

            // The item lookup also uses the old path, because FindBoxnetItems matches stored paths
            // by prefix.
            IList<Item> itemsInFolder = FindBoxnetItems(folder);

            BoxnetFolder afterMoveFolder = folderStructureManager.MoveFolder(folder, destinationFolder);
            String newFullPath = afterMoveFolder.GetFullPath();

            IList<Item> newItems = new List<Item>();
            foreach (Item item in itemsInFolder)
            {
                Item newItem = item.GetShallowCopy();
                // String.Replace substitutes every occurrence. For example, old '/A/B' and new
                // '/C/B' turn '/A/B/x.txt' into '/C/B/x.txt'.
                newItem.Path = newItem.Path.Replace(oldFullPath, newFullPath);
                newItems.Add(newItem);
            }
            log.DebugFormat("for folder: {0} found {1} items", oldFullPath, itemsInFolder.Count);
            log.DebugFormat("for folder: {0} made {1} new items", newFullPath, newItems.Count);
            // Both lists are built in the same order, so index i of the original items matches
            // index i of the rewritten ones.
            dataStoreManager.Item.UpdateItems(itemsInFolder, newItems);
        }
        #endregion

        #region MoveFile
        /// <summary>
        /// The wait for the crawler runs inside the try, so isAborted is reset even when the wait
        /// or the API call fails. Failures are rethrown after logging.
        /// </summary>
        public void MoveFile(BoxnetFile file,
            BoxnetFolder destinationFolder)
        {
            try
            {
                SignalAbortAndWaitForCompletion();
                BoxnetApi.Move(authenticationController.AuthToken.Token,
                                Target.File, file.Id, destinationFolder.Id);
            }
            catch (Exception ex)
            {
                log.Error("MoveFile.Exception: ", ex);
                isAborted = false;
                throw;
            }
            finally
            {
                isAborted = false;
            }
            // Reparents the in-memory file so that GetFullPath gives the destination path.
            file.Parent = destinationFolder;
            // Only the stored item changes here; the cached folder tree is not updated by this
            // method.
            Item storedItem = dataStoreManager.Item.GetItem("Boxnet",
                                                    ItemType.File, file.Id.ToString());
            if (storedItem != null)
            {
                Item deepcopy = storedItem.GetDeepCopy();
                // Update the Item properties with the properties of the item with the passed Id.
                deepcopy.Info = Helper.GetInfo(destinationFolder.Id, String.Empty);
                // Info now carries the destination folder Id with an empty shared token, and Path
                // the new full path.
                deepcopy.Path = file.GetFullPath();
                dataStoreManager.Item.UpdateItem(storedItem, deepcopy);
            }
        }
        #endregion

        #region CopyFile
        /// <summary>
        /// Copies remotely only. No store or cache change follows, so the copy shows up locally
        /// only when a later crawl lists it.
        /// </summary>
        public void CopyFile(BoxnetFile file,
            BoxnetFolder destinationFolder)
        {
            try
            {
                SignalAbortAndWaitForCompletion();
                BoxnetApi.Copy(authenticationController.AuthToken.Token,
                                Target.File, file.Id, destinationFolder.Id);
            }
            catch (Exception ex)
            {
                log.Error("CopyFile.Exception: ", ex);
                isAborted = false;
                throw;
            }
            finally
            {
                isAborted = false;
            }
        }
        #endregion

        #region RenameFolder

        /// <summary>
        /// Returns false without any call when the name is unchanged, and false when the API or any
        /// later step throws. It returns true only after the remote rename, the cache rename and
        /// the item path rewrite have all succeeded.
        /// </summary>
        public bool RenameFolder(BoxnetFolder folder, String newName)
        {
            ArgumentValidator.ValidateNotNull(folder, "folder");
            ArgumentValidator.ValidateNotNullAndEmpty(newName, "newName");

            if (newName == folder.Name)
            {
                return false;
            }

            try
            {

                SignalAbortAndWaitForCompletion();
                BoxnetApi.Rename(authenticationController.AuthToken.Token,
                                Target.Folder, folder.Id, newName);

                // Read before folderStructureManager.RenameFolder, so it still contains the old
                // name.
                string oldFullPath = folder.GetFullPath();
                log.DebugFormat("old full path: {0}", oldFullPath);
                // Collects the stored items of the whole subtree by the old path prefix, before
                // the cache learns the new name.
                IList<Item> itemsInFolder = FindBoxnetItems(folder);
                folderStructureManager.RenameFolder(folder, newName);
                log.DebugFormat("renamed folder {0} to {1}", folder.Name, newName);
                IList<Item> newItems = new List<Item>();
                foreach (Item item in itemsInFolder)
                {
                    Item deepcopy = item.GetShallowCopy();
                    // After the cache rename, folder.GetFullPath() gives the new path, so the old
                    // prefix in each stored path is replaced with it.
                    deepcopy.Path = deepcopy.Path.Replace(oldFullPath, folder.GetFullPath());
                    newItems.Add(deepcopy);
                }
                log.DebugFormat("new full path: {0}", folder.GetFullPath());
                dataStoreManager.Item.UpdateItems(itemsInFolder, newItems);
                log.DebugFormat("Update all links in tags to folder: {0} and its subfolders", folder.Name);
                // Cleared on both exits, because SignalAbortAndWaitForCompletion set it at the
                // start.
                isAborted = false;
                return true;
            }
            catch (Exception ex)
            {
                log.Error(String.Format("An exception occurred while renaming {0} in {1}", folder.Name, newName), ex);
                isAborted = false;
                return false;
            }
        }
        #endregion

        #region ForceCrawl

        /// <summary>
        /// Forces the crawler to start crawling. 
        /// </summary>
        public void ForceCrawl()
        {
            // The flag makes the next pass skip HasFolderChanged. When the thread is between
            // passes, Interrupt wakes it from its sleep with ThreadInterruptedException, which the
            // loop swallows. While a pass runs, no interrupt is sent. The thread must exist, so
            // this needs Init first.
            lock(mutex)
            {
                isCrawlingScheduled = true;
                if(!isWorking)
                {
                    thread.Interrupt();
                }
            }
        }

        #endregion

        #region RefreshFolder

        /// <summary>
        /// Runs CrawlFolder for one folder on a new thread and returns at once. CrawlFolder catches
        /// its own errors, so this catch only covers creating and starting the thread.
        /// </summary>
        public void RefreshFolder(long folderId)
        {
            try
            {
                Thread t = new Thread(new ParameterizedThreadStart(CrawlFolder));
                // The Id is boxed as a long, and CrawlFolder unboxes it with a (long) cast.
                t.Start(folderId);
            }
            catch(Exception ex)
            {
                log.Error("Didn't refresh folder: " + folderId, ex);
            }
        }

        #endregion

        #region GetFolderTree

        public BoxnetFolder GetFolderTree()
        {
            // Id 0 is the folder the crawl loop treats as the root before it updates the store.
            return GetFolderTree(0);
        }

        public BoxnetFolder GetFolderTree(long folderId)
        {
            // Not forced, so it returns null when no crawl is scheduled and HasFolderChanged sees
            // no change. AuthToken must be non-null here.
            return GetFolderTree(folderId, this.AuthenticationController.AuthToken.Token, false);
        }

        #endregion

        #region CreateItem

        /// <summary>
        /// Builds an unsaved Item and its tags from a file; nothing is written to the store.
        /// file.Parent must be set, because Info uses the parent's Id and Path uses the full path
        /// through the ancestors.
        /// </summary>
        public KeyValuePair<Item, IList<Tag>> CreateItem(BoxnetFile file)
        {
            ArgumentValidator.ValidateNotNull(file, "file");

            BoxnetFilePermissionsItem itemdata =
                new BoxnetFilePermissionsItem();
            // Null or empty permissions leave the permissions item at its defaults.
            if (!String.IsNullOrEmpty(file.Permissions))
            {
                itemdata.Permissions = file.Permissions;
            }

            // Info combines the parent folder Id with the parsed shared-link token for shared
            // files, or with an empty string otherwise. FindFolderItems finds a folder's items by
            // matching Info against GetInfo(folderId, empty) as a prefix.
            Item item = new Item
                            {
                                Info = Helper.GetInfo(file.Parent.Id, file.Shared
                                                                        ? Helper.
                                                                              ParseSharedToken
                                                                              (file.SharedLink)
                                                                        : String.Empty),
                                Date = file.Updated,
                                Description = file.Name,
                                Id = file.Id.ToString(),
                                Path = file.GetFullPath(),
                                Person = Environment.UserName,
                                Source = "Boxnet",
                                Data = itemdata
                            };
            // One Tag per name in file.Tags, kept in file order and not de-duplicated.
            IList<Tag> tags = new List<Tag>();
            foreach (string tagName in file.Tags)
            {
                tags.Add(new Tag(tagName));
            }
            return new KeyValuePair<Item, IList<Tag>>(item, tags);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Detaches from token changes before stopping, so no restart is queued during shutdown.
        /// StopCrawl throws when the crawler is not running.
        /// </summary>
        public void Dispose()
        {
            authenticationController.AuthTokenChanged -= authenticationController_AuthTokenChanged;
            StopCrawl();
        }
        #endregion

        #endregion

        #region Protected

        #region OnCrawlStarted

        /// <summary>
        /// Called when the crawler started to crawl.
        /// </summary>
        /// <param name="e">
        /// The arguments of the event.
        /// </param>
        protected virtual void OnCrawlStarted(EventArgs e)
        {
            // The event argument must be non-null. Handlers run on the crawl thread, inside the
            // pass's try, so a handler that throws marks that pass as failed.
            ArgumentValidator.ValidateNotNull(e, "e");
            if(crawlStarted != null)
            {
                crawlStarted(this, e);
            }
        }

        #endregion

        #region OnCrawlCompleted

        /// <summary>
        /// Called when the crawler completed crawling.
        /// </summary>
        /// <param name="e">
        /// The arguments of the event.
        /// </param>
        protected virtual void OnCrawlCompleted(EventArgs e)
        {
            // The event argument must be non-null. This is called from the crawl loop's finally
            // block after isWorking has been cleared, so folder operations may already proceed
            // while handlers run.
            ArgumentValidator.ValidateNotNull(e, "e");
            if(crawlCompleted != null)
            {
                crawlCompleted(this, e);
            }
        }

        #endregion

        #endregion

        #region Private

        #region authenticationController_AuthTokenChanged

        /// <summary>
        /// Runs on its own thread so the code raising the event is not blocked while StopCrawl
        /// joins the crawler. The steps run in order: stop the crawl, delete every Boxnet item and
        /// the saved structure, call CreateTable with true for the folder and comments record
        /// tables, clear the cached root, and start a fresh crawl.
        /// </summary>
        private void authenticationController_AuthTokenChanged(object sender,
            AuthTokenChangedEventArgs e)
        {
            new Thread(new ThreadStart(
                           delegate
                           {
                               StopCrawl();
                               // GetItems with null filters is the same call ListBoxnetItems uses
                               // to read all stored Boxnet items.
                               dataStoreManager.Item.DeleteItems(
                                   dataStoreManager.Item.GetItems("Boxnet", null, null));
                               dataStoreManager.UserData.DeleteUserData(CRAWLED_FOLDERS_KEY);
                               dataStoreManager.Record.CreateTable
                                   <Teldera.Plugin.DataSource.Boxnet.Entities.BoxnetFolderRecord>(
                                    true);
                               dataStoreManager.Record.CreateTable
                                   <Teldera.Plugin.DataSource.Boxnet.Entities.CommentsRecord>(true);
                               // Clearing the root makes the new thread's start-up take the
                               // no-root branch, where it consults the saved structure, which was
                               // deleted above.
                               folderStructureManager.ClearRootFolder();
                               StartCrawl();
                           })).Start();
        }
        #endregion

        #region StartCrawl

        private void StartCrawl()
        {
            if (thread != null)
            {
                throw new InvalidOperationException("The crawler works already.");
            }

            // Thread body: a one-time structure load, then the crawl loop until isShutdown is set.
            thread = new Thread(new ThreadStart(
                                    delegate
                                    {
                                        // Load root folder
                                        lock (mutex)
                                        {
                                            // isWorking also covers the structure load, so
                                            // SignalAbortAndWaitForCompletion waits for it too.
                                            isWorking = true;
                                        }
                                        // Without a token the thread ends at once and no loop
                                        // runs. A later token change restarts it through
                                        // authenticationController_AuthTokenChanged.
                                        if(authenticationController.AuthToken == null)
                                        {
                                            lock (mutex)
                                            {
                                                isWorking = false;
                                            }
                                            return;
                                        }

                                        BoxnetFolder newStructue = null;
                                        try
                                        {
                                            folderStructureManager.Init();
                                            // When the manager has no root after Init, a structure
                                            // saved under CRAWLED_FOLDERS_KEY is loaded and
                                            // deleted, so it is used only once.
                                            if (LastCrawledFolder == null)
                                            {
                                                if (dataStoreManager.UserData.IsUserDataStored(
                                                    CRAWLED_FOLDERS_KEY))
                                                {
                                                    newStructue =
                                                        (BoxnetFolder)
                                                        dataStoreManager.UserData.GetUserData(
                                                            CRAWLED_FOLDERS_KEY);
                                                    dataStoreManager.UserData.DeleteUserData(
                                                        CRAWLED_FOLDERS_KEY);
                                                    if (newStructue != null)
                                                    {
                                                        log.Debug("Converted structure");
                                                        folderStructureManager.UpdateRootFolder(
                                                            newStructue);
                                                    }
                                                }

                                            }
                                            // When a cached root already existed and nothing was
                                            // loaded from user data, the root is refreshed with
                                            // UpdateRootFolderSlient instead of being replaced.
                                            if (newStructue == null && LastCrawledFolder != null)
                                            {
                                                folderStructureManager.UpdateRootFolderSlient();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed load is only logged; the loop still starts
                                            // with whatever root the manager holds.
                                            log.Error("loading root folder failed.",
                                                      ex);
                                        }

                                        // Start
                                        while (!isShutdown)
                                        {
                                            try
                                            {
                                                lock (mutex)
                                                {
                                                    // Both flags are set under the mutex, so ForceCrawl
                                                    // sees a consistent isWorking while it decides
                                                    // whether to interrupt.
                                                    isWorking = true;
                                                    isCrawlError = false;
                                                }
                                                OnCrawlStarted(EventArgs.Empty);
                                                // An invalid token marks the pass as failed without
                                                // calling the API, and the loop still sleeps and
                                                // retries.
                                                if(authenticationController.IsAuthTokenValid())
                                                {
                                                    if (isCrawlingScheduled)
                                                    {
                                                        log.Debug("crawling scheduled");
                                                    }
                                                    // A null result means nothing changed and no crawl
                                                    // was scheduled, so the store is left alone for this
                                                    // pass.
                                                    BoxnetFolder folder = GetFolderTree();
                                                    if (folder != null)
                                                    {
                                                        // Only a tree rooted at Id 0 updates the store. The
                                                        // item listing runs before the cached root is
                                                        // replaced, and the scheduled flag is cleared only
                                                        // after both succeed, so a failed pass leaves the
                                                        // next one forced.
                                                        if (folder.Id == 0)
                                                        {
                                                            log.Debug("Update store");
                                                            ListBoxnetItems();
                                                            folderStructureManager.
                                                                UpdateRootFolder(
                                                                folder);
                                                            isCrawlingScheduled = false;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    isCrawlError = true;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                log.Error("The crawler failed while crawling.", ex);
                                                isCrawlError = true;
                                            }
                                            finally
                                            {
                                                // Cleared before CrawlCompleted fires, so a folder
                                                // operation waiting on isWorking can proceed as soon
                                                // as the pass is over.
                                                lock (mutex)
                                                {
                                                    isWorking = false;
                                                }
                                                OnCrawlCompleted(EventArgs.Empty);
                                            }

                                            // Now sleep 20 minutes.
                                            if (!isShutdown)
                                            {
                                                try
                                                {
                                                    // 1,200,000 ms is 20 minutes. ForceCrawl and
                                                    // StopCrawl cut the sleep short with
                                                    // Thread.Interrupt.
                                                    Thread.Sleep(1200000);
                                                }
                                                catch (ThreadInterruptedException)
                                                {
                                                    // Do nothing, just wake up.
                                                }
                                            }

                                        }
                                    }));
            thread.Start();
        }
        #endregion

        #region SignalAbortAndWaitForCompletion

        /// <summary>
        /// Sets isAborted and cancels the current abort signal so that blocking API calls return.
        /// It then polls isWorking every 100 ms until the pass ends, and returns at once if the
        /// crawler is sleeping. Callers must reset isAborted afterwards.
        /// </summary>
        private void SignalAbortAndWaitForCompletion()
        {
            this.isAborted = true;

            // Signal API calls to abort.
            callAbortSignal.SignalCancel();

            // Wait for completion.
            while (this.isWorking)
            {
                // So busy.
                Thread.Sleep(100);
            }
            // Replaced only after the wait, so calls made after the wait get a signal that is not
            // already cancelled.
            callAbortSignal = new CallAbortSignal();
        }

        #endregion

        #region StopCrawl

        /// <summary>
        /// Throws when no thread exists. Sets isShutdown so the loop and the recursive fetches
        /// stop, cancels API calls, interrupts any sleep and joins the thread. It then resets the
        /// thread, the flag and the abort signal so StartCrawl can run again.
        /// </summary>
        private void StopCrawl()
        {
            if (thread == null)
            {
                throw new InvalidOperationException("The crawler is inactive.");
            }

            lock (mutex)
            {
                isShutdown = true;
            }

            // Signal API calls to abort.
            callAbortSignal.SignalCancel();
            try
            {
                // Interrupt failures are ignored; Join below still waits for the thread to end.
                thread.Interrupt();
            }
            catch
            {

            }

            // And wait for termination.
            thread.Join();
            thread = null;

            // Reset only after Join, so the ending thread still sees the shutdown flag.
            isShutdown = false;

            // Create a new abort signal.
            callAbortSignal = new CallAbortSignal();
        }

        #endregion

        #region GetNumberOfChildren

        /// <summary>
        /// Returns a checksum of the direct children, not a count. It sums each subfolder's and
        /// file's Updated time in whole seconds after BoxnetApi.ZERO_DATETIME and skips earlier
        /// times. For example, two files updated 100.7 and 50 seconds after that instant give 100 +
        /// 50 = 150. The cast truncates the fraction.
        /// </summary>
        private ulong GetNumberOfChildren(BoxnetFolder folder)
        {
            ulong total = 0;
            foreach (BoxnetFolder current in folder.SubFolders)
            {
                if (current.Updated >= BoxnetApi.ZERO_DATETIME)
                {
                    total += (ulong) (current.Updated -
                                         BoxnetApi.ZERO_DATETIME).TotalSeconds;
                }
            }
            foreach (BoxnetFile current in folder.Files)
            {
                if (current.Updated >= BoxnetApi.ZERO_DATETIME)
                {
                    total += (ulong) (current.Updated -
                                         BoxnetApi.ZERO_DATETIME).TotalSeconds;
                }
            }

            return total;
        }

        #endregion

        #region HasFolderChanged

        /// <summary>
        /// A change test on the root level only. It returns false only when the fresh root has the
        /// same numbers of subfolders and files, the same Updated checksum, and every fresh
        /// subfolder Id exists in the cached root with equal Permissions. A missing cached root,
        /// any difference, or any exception counts as a change.
        /// </summary>
        private bool HasFolderChanged(string token)
        {
            if (folderStructureManager.RootFolder == null)
            {
                return true;
            }
            BoxnetFolder nowFolder;
            try
            {
                nowFolder =
                    BoxnetApi.GetAccountTree(token, 0,
                                             GetAccountTreeOptions.SimpleCall |
                                             GetAccountTreeOptions.ShowPermissions, callAbortSignal);
                if (folderStructureManager.RootFolder.SubFolders.Count ==
                    nowFolder.SubFolders.Count &&
                    folderStructureManager.RootFolder.Files.Count ==
                    nowFolder.Files.Count &&
                    GetNumberOfChildren(folderStructureManager.RootFolder) ==
                    GetNumberOfChildren(nowFolder))
                {
                    // Indexes the cached root's direct subfolders by Id so that each fresh
                    // subfolder can be checked in one lookup.
                    IDictionary<long, BoxnetFolder> folders = new Dictionary<long, BoxnetFolder>();

                    foreach (BoxnetFolder folder in folderStructureManager.RootFolder.SubFolders)
                    {
                        folders[folder.Id] = folder;
                    }

                    bool hasFolderChanged = false;

                    foreach (BoxnetFolder folder in nowFolder.SubFolders)
                    {
                        // Equal counts mean an unknown Id implies a replaced folder, and a
                        // Permissions difference alone also counts as a change.
                        if (!folders.ContainsKey(folder.Id) || folder.Permissions != folders[folder.Id].Permissions)
                        {
                            hasFolderChanged = true;
                            break;
                        }
                    }

                    if (!hasFolderChanged)
                    {
                        log.Debug("Nothing has changed");
                        return false;
                    }
                }
            }
            catch
            {
                log.Debug("Full update");
            }
            return true;
        }

        #endregion

        #region GetTreeWithoutFilesPermission

        /// <summary>
        /// This method solves the problem, when for any reason Box.net does not return
        /// 'Permission' fields for the sub folders.
        /// </summary>
        /// <param name="folderId">Id of the root folder.</param>
        /// <param name="authToken">Authentication token.</param>
        /// <returns></returns>
        private BoxnetFolder GetTreeWithoutFilesPermission(long folderId, string authToken)
        {
            // Fetches only the folders directly under folderId, then builds each subfolder's
            // branch through forced GetFolderTree calls and attaches it under this root. On
            // shutdown or abort it returns the root with its original, unexpanded SubFolders.
            BoxnetFolder treeRoot = BoxnetApi.GetAccountTree(authToken, folderId,
                GetAccountTreeOptions.SimpleCall | GetAccountTreeOptions.OnlyFolders | GetAccountTreeOptions.ShowPermissions, callAbortSignal);
            IList<BoxnetFolder> folders = new List<BoxnetFolder>();
            foreach (BoxnetFolder folder in treeRoot.SubFolders)
            {
                if(isShutdown || isAborted)
                {
                    return treeRoot;
                }
                // force skips HasFolderChanged. With a recorded timeout, GetFolderTree comes
                // straight back here for the subfolder, recursing one level at a time.
                BoxnetFolder branch = GetFolderTree(folder.Id, authToken, true);
                branch.Parent = treeRoot;
                folders.Add(branch);
            }
            // Assigned only after every branch has been fetched, so an early return leaves the
            // list from the first call.
            treeRoot.SubFolders = folders;
            return treeRoot;
        }
        #endregion

        #region GetFolderTree

        /// <summary>
        /// Gets the folder tree.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="force">force crawling</param>
        /// <returns>
        /// The folder tree or null when there are no differences with the last crawled tree.
        /// </returns>
        private BoxnetFolder GetFolderTree(long folderId, string authToken, bool force)
        {
            // The change check runs only when neither a crawl is scheduled nor force is set.
            if (!isCrawlingScheduled && !force && !HasFolderChanged(authToken))
            {
                return null;
            }

            BoxnetFolder result = null;
            // Once any server timeout has been counted, every later fetch takes the
            // folder-by-folder path. Nothing in this class lowers the counter.
            if (serverTimeoutErrorOccurred > 0)
            {
                result = GetTreeWithoutFilesPermission(folderId, authToken);
                return result;
            }

            try
            {
                // Two calls: one for the folder hierarchy with permissions, and a simple call
                // whose Files list is attached to that result.
                result = BoxnetApi.GetAccountTree(authToken, folderId,
                    GetAccountTreeOptions.OnlyFolders | GetAccountTreeOptions.ShowPermissions, callAbortSignal);
                result.Files = BoxnetApi.GetAccountTree(authToken, folderId,
                    GetAccountTreeOptions.SimpleCall | GetAccountTreeOptions.ShowPermissions, callAbortSignal).Files;
            }
            catch (BoxnetTransportException ex)
            {
                // An internal server error retries once with the folder-by-folder fetch. Other
                // transport errors are rethrown after the counter is raised for timeouts, so the
                // next pass takes the slower path.
                if (ex.IsInternalServerError())
                {
                	log.Debug("server timeout error, varying the settings of root crawling");
                    result = GetTreeWithoutFilesPermission(folderId, authToken);
                }
                else
                {
                    if (ex.IsServerTimeoutError())
                    {
                        serverTimeoutErrorOccurred++;
                        log.WarnFormat("Server timeout error ({0} times), trying again.", serverTimeoutErrorOccurred);
                    }

                    throw;
                }
            }
            return result;
        }

        #endregion

        #region ListBoxnetItems

        /// <summary>
        /// Rebuilds the full item set from the root and overlays the items recorded by AddItem and
        /// the deletions recorded by DeleteFile and DeleteFolder. It then reconciles the result
        /// with every stored Boxnet item. Transport errors other than the handled ones propagate to
        /// the crawl loop.
        /// </summary>
        private void ListBoxnetItems()
        {
            try
            {
                log.Debug("Update items");
                if (authenticationController.AuthToken == null)
                {
                    log.Debug("Aborting item update because no auth token available.");
                    return;
                }

                log.DebugFormat("Generating item update based on token for email '{0}'.", authenticationController.AuthToken.User.Email);
                IDictionary<Item, IList<Tag>> items = null;
                try
                {
                    if (serverTimeoutErrorOccurred > 0)
                    {
                        // With a recorded timeout, the root is fetched with SimpleCall and force
                        // set to true, so GetItemsFromFolder fetches each subfolder separately.
                        items = GetItemsFromFolder(BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token, 0,
                            GetAccountTreeOptions.SimpleCall, callAbortSignal), true);
                    }
                    else
                    {
                        // Otherwise one full-tree call supplies everything, and subfolders are
                        // walked in memory.
                        items = GetItemsFromFolder(
                            BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token, 0, callAbortSignal),
                            false);
                    }
                }
                catch(BoxnetTransportException ex)
                {
                    if (ex.IsInternalServerError())
                    {
                        log.Debug("server timeout error, varying the settings of file crawling");
                        items = GetItemsFromFolder(
                            BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token, 0,
                                GetAccountTreeOptions.SimpleCall, callAbortSignal), true);
                    }
                    else
                    {
                        if (ex.IsServerTimeoutError())
                        {
                            serverTimeoutErrorOccurred++;
                            log.WarnFormat("Server timeout error ({0} times), trying again.", serverTimeoutErrorOccurred);
                        }

                        throw;
                    }
                }

                // A shutdown or abort can leave the listing partial, so nothing is reconciled and
                // the pending entries stay for the next pass.
                if (isShutdown || isAborted)
                {
                    return;
                }

                IList<Item> storedItems =
                    DataStoreManager.Item.GetItems("Boxnet", null, null);

                lock (onfileCreatedItemsMutex)
                {
                    // Non-null entries are added to the listing, or replace the listed item,
                    // together with their attached tags. Null entries remove any listed item with
                    // that Id through a linear scan.
                    foreach (long key in onfileCreatedItems.Keys)
                    {
                        Item item = onfileCreatedItems[key];
                        if (item != null)
                        {
                            items[item] = dataStoreManager.ItemTag.GetAttachedTags(item);
                        }
                        else
                        {
                            foreach (Item itemkey in items.Keys)
                            {
                                if (itemkey.Id == key.ToString())
                                {
                                    // The break follows Remove immediately, because changing the
                                    // dictionary invalidates the enumerator.
                                    items.Remove(itemkey);
                                    break;
                                }
                            }
                        }
                    }
                    // Cleared while the lock is still held, so each pending entry is applied once
                    // and entries recorded later wait for the next pass.
                    onfileCreatedItems.Clear();
                }

                IntegrateItems(items, storedItems);
            }
            finally
            {
                log.Debug("Update items finished");
            }
        }

        #endregion

        #region GetItemsFromFolder

        /// <summary>
        /// Collects items for the folder's files, then handles each subfolder. With force false it
        /// uses the in-memory subfolder; with force true it fetches the subfolder again and
        /// recurses. The flag passed down is true only when that fetch used SimpleCall, so deeper
        /// levels keep fetching one folder at a time.
        /// </summary>
        private IDictionary<Item, IList<Tag>> GetItemsFromFolder(BoxnetFolder folder, bool force)
        {
            IDictionary<Item, IList<Tag>> items = new Dictionary<Item, IList<Tag>>();
            foreach (BoxnetFile file in folder.Files)
            {
                // Dictionary.Add throws ArgumentException when an equal item key is already
                // present among this folder's files.
                items.Add(CreateItem(file));
            }

            foreach (BoxnetFolder subFolder in folder.SubFolders)
            {
                // Returns what has been collected so far. ListBoxnetItems then sees the same flags
                // and skips reconciliation.
                if (isShutdown || isAborted)
                {
                    return items;
                }
                IDictionary<Item, IList<Tag>> subItems;
                if (force)
                {
                    bool useServerTimeoutTweak = false;
                    BoxnetFolder crawledSubFolder;
                    try
                    {
                        if (serverTimeoutErrorOccurred > 0)
                        {
                            crawledSubFolder = BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token, subFolder.Id,
                                GetAccountTreeOptions.SimpleCall, callAbortSignal);
                            useServerTimeoutTweak = true;
                        }
                        else
                            crawledSubFolder = BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token,
                                subFolder.Id, callAbortSignal);
                    }
                    catch (BoxnetTransportException ex)
                    {
                        // A timeout raises the counter first. The SimpleCall retry then runs for
                        // an internal server error, or for any transport error once a timeout has
                        // ever been counted; anything else is rethrown.
                        if (ex.IsServerTimeoutError())
                        {
                            serverTimeoutErrorOccurred++;
                            log.WarnFormat("Server timeout error ({0} times), trying again.", serverTimeoutErrorOccurred);
                        }

                        if (ex.IsInternalServerError() || serverTimeoutErrorOccurred > 0)
                        {
                            crawledSubFolder = BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token,
                                subFolder.Id, GetAccountTreeOptions.SimpleCall, callAbortSignal);
                            useServerTimeoutTweak = true;
                        }
                        else
                        {
                            throw;
                        }
                    }
                        
                    // Links the fetched subfolder into this folder so that CreateItem's full paths
                    // include its ancestors.
                    crawledSubFolder.Parent = folder;
                    subItems = GetItemsFromFolder(crawledSubFolder, useServerTimeoutTweak);
                }
                else
                {
                    subItems = GetItemsFromFolder(subFolder, false);
                }
                foreach (Item subItem in subItems.Keys)
                {
                    // Items from deeper levels overwrite any equal key already collected, and the
                    // duplicate is only logged.
                    if (items.ContainsKey(subItem))
                    {
                        log.Debug(subItem);
                    }
                    items[subItem] = subItems[subItem];
                }
            }
            return items;
        }

        #endregion

        #region CrawlFolder

        /// <summary>
        /// Refreshes one cached folder. It fetches the folder's direct files and subfolders and
        /// renames the cached folder if its name changed. It then reconciles the folder's direct
        /// items with those stored, and puts the fresh subfolder list into the cache while keeping
        /// each known subfolder's cached contents.
        /// </summary>
        private void CrawlFolder(object folderIdObj)
        {
            // The argument must be a boxed long; any other type throws InvalidCastException
            // outside the try.
            long folderId = (long)folderIdObj;
            try
            {
                log.DebugFormat("Start ItemUpdate for folder: {0}", folderId);
                if (!authenticationController.IsAuthTokenValid())
                {
                    log.DebugFormat("Not crawling {0} because no valid auth token available anymore.", folderId);
                    return;
                }

                BoxnetFolder folder = BoxnetApi.GetAccountTree(authenticationController.AuthToken.Token, folderId,
                    GetAccountTreeOptions.SimpleCall | GetAccountTreeOptions.ShowPermissions);
                log.DebugFormat("getAccoutTree returns {1} for folder: {0}", folderId, folder.Files.Count);

                BoxnetFolder lastCrawledFolder = GetFolder(folderId);
                
                // Only items directly inside the folder are compared, so IntegrateItems deletes
                // only those stored files of this folder that are gone.
                IList<Item> storedItems = FindFolderItems(lastCrawledFolder);
                        
                log.DebugFormat("previous crawl had {1} files for folder: {0}", folderId, storedItems.Count);

                if (lastCrawledFolder.Name != folder.Name)
                {
                    lastCrawledFolder.Name = folder.Name;
                    folderStructureManager.RenameFolder(lastCrawledFolder, folder.Name);
                }

                IDictionary<Item, IList<Tag>> items = new Dictionary<Item, IList<Tag>>();
                    
                foreach (BoxnetFile file in folder.Files)
                {
                    // Parent is set to the cached folder so that the new items' Path and Info
                    // match the stored ones.
                    file.Parent = lastCrawledFolder;
                    KeyValuePair<Item, IList<Tag>> item = CreateItem(file);
                    items.Add(item);
                    log.DebugFormat("item found with id {0} for folder {1}", folderId, item.Key);
                }
                log.DebugFormat("found a total of {1} items for folder {0}", folderId, items.Count);

                IntegrateItems(items, storedItems);

                IList<BoxnetFolder> subFolders = folder.SubFolders;
                bool changed = false;
                // loop lastcrawled subfolders
                foreach (BoxnetFolder current1 in lastCrawledFolder.SubFolders)
                {
                    bool found = false;
                    // loop new subfolders
                    foreach (BoxnetFolder current2 in subFolders)
                    {
                        // A fresh subfolder that matches a cached one takes over the cached files,
                        // subfolders and parent. Their children are reparented to it, so the
                        // cached subtree survives the list swap below.
                        if (current2.Id == current1.Id)
                        {
                            // folder ids are equal
                            found = true;

                            // replace newSub with oldSub
                            current2.Files = current1.Files;
                            current2.Parent = current1.Parent;
                            current2.SubFolders = current1.SubFolders;

                            foreach (BoxnetFolder subsub in current1.SubFolders)
                            {
                                subsub.Parent = current2;
                            }
                            foreach (BoxnetFile subfile in current1.Files)
                            {
                                subfile.Parent = current2;
                            }

                            if (current2.Name != current1.Name)
                            {
                                // A renamed subfolder goes through RenameFolder, which calls the
                                // rename API, waits on the crawler and rewrites the stored item
                                // paths.
                                RenameFolder(current1, current2.Name);
                                changed = true;
                            }
                            break;
                        }
                    }
                    // A cached subfolder missing from the fresh list marks a change.
                    changed |= !found;
                }

                // With no rename, no removal and equal counts, the cached list is kept. Otherwise
                // it is replaced by the fresh list, and the folder is passed to the manager again
                // under its current name.
                if (changed || lastCrawledFolder.SubFolders.Count != subFolders.Count)
                {
                    lastCrawledFolder.SubFolders = subFolders;
                    folderStructureManager.RenameFolder(lastCrawledFolder, folder.Name);
                }


                folderStructureManager.UpdateIndexAndRecord(lastCrawledFolder);
            }
            catch (Exception ex)
            {
                // This API error is treated as the folder no longer existing: its direct stored
                // items and its cached entry are removed.
                if (ex is BoxnetApiException && ex.Message == "e_access_denied_insufficient_permissions")
                {
                    log.DebugFormat("the folder '{0}' does not exist anymore... purging", folderId);
                    if (LastCrawledFolder != null)
                    {
                        BoxnetFolder lastCrawledFolder = GetFolder(folderId);
                        if (lastCrawledFolder != null)
                        {
                            IList<Item> itemsToRemove = FindFolderItems(lastCrawledFolder);
                            dataStoreManager.Item.DeleteItems(itemsToRemove);
                            folderStructureManager.DeleteFolder(folderId);
                        }
                        log.Debug("For now all links in tags to folder " + folderId + " and its subfolders have been removed");
                    }                        
                }
                else
                {
                    // Any other failure is only logged; this thread ends without retrying.
                    log.Error("for folder with id " + folderId, ex);
                }
            }
            finally
            {
                log.DebugFormat("End ItemUpdate for folder: {0}", folderId);
            }
        }

        #endregion

        #region FindBoxnetItems

        /// <summary>
        /// Returns the stored Boxnet items in the folder or any of its descendants. A LIKE prefix
        /// query on the full path narrows the candidates. Each candidate is then kept only when the
        /// parent Id read from its Info belongs to the subtree, which drops siblings such as
        /// '/A/Bc' that share the prefix '/A/B'.
        /// </summary>
        private IList<Item> FindBoxnetItems(BoxnetFolder folder)
        {
            string folderPath = folder.GetFullPath();

            // Escaping keeps '%' or '_' in folder names literal ahead of the trailing wildcard.
            ISearchQuery pathSearchQuery = new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Like, SimpleSearchQuery.EscapeLikeValue(folderPath) + '%');
            ISearchQuery sourceSearchQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, "Boxnet");
            ISearchQuery searchQuery = new CompositeSearchQuery(CompositionType.And, sourceSearchQuery, pathSearchQuery);
            IList<Item> items = dataStoreManager.Item.GetItems(searchQuery);

            IDictionary<long, BoxnetFolder> folders = new Dictionary<long, BoxnetFolder>();
            folders[folder.Id] = folder;
            BoxnetFolderTreeToDictionary(folders, folder.SubFolders);

            IList<Item> itemsToRemove = new List<Item>();
            foreach (Item item in items)
            {
                long tagfolderId = Helper.GetParentFolderId(item);
                if (folders.ContainsKey(tagfolderId))
                {
                    itemsToRemove.Add(item);
                }
            }
            return itemsToRemove;
        }

        /// <summary>
        /// Adds every folder of the subtree by Id, depth first; a repeated Id overwrites the
        /// earlier entry.
        /// </summary>
        private void BoxnetFolderTreeToDictionary(IDictionary<long, BoxnetFolder> dict, IList<BoxnetFolder> folders)
        {
            foreach (BoxnetFolder folder in folders)
            {
                dict[folder.Id] = folder;
                BoxnetFolderTreeToDictionary(dict, folder.SubFolders);
            }
        }
        #endregion

        #region FindFolderItems

        /// <summary>
        /// Finds the stored items directly contained in the specified folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        private IList<Item> FindFolderItems(BoxnetFolder folder)
        {
            // Requires Path to equal the folder's full path followed by '/' and Info to begin with
            // GetInfo(folder.Id, empty). Combined with the source, these select the folder's
            // direct items.
            ISearchQuery pathSearchQuery = new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Equal, folder.GetFullPath() + "/");
            ISearchQuery infoSearchQuery = new SimpleSearchQuery(ItemProperty.Info, ComparisonType.Like, SimpleSearchQuery.EscapeLikeValue(Helper.GetInfo(folder.Id, String.Empty)) + '%');
            ISearchQuery sourceSearchQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, "Boxnet");
            ISearchQuery searchQuery = new CompositeSearchQuery(CompositionType.And, sourceSearchQuery, pathSearchQuery, infoSearchQuery);
            return dataStoreManager.Item.GetItems(searchQuery);
        }
        #endregion

        #region IntegrateItems

        /// <summary>
        /// Reconciles by Id in three ways. New items with a stored Id are updated as old and new
        /// pairs, the rest are created, and stored items whose Id no longer appears are deleted.
        /// For example, new {1,2} and stored {2,3} creates 1, updates 2 and deletes 3. Among
        /// duplicate stored Ids the last one wins.
        /// </summary>
        private void IntegrateItems(IDictionary<Item, IList<Tag>> newItems, IList<Item> oldItems)
        {
            IDictionary<string, Item> newItemsDict = new Dictionary<string, Item>();
            foreach (Item newItem in newItems.Keys)
            {
                newItemsDict[newItem.Id] = newItem;
            }

            IDictionary<string, Item> oldItemsDict = new Dictionary<string, Item>();
            foreach (Item oldItem in oldItems)
            {
                oldItemsDict[oldItem.Id] = oldItem;
            }

            IList<Item> itemsToCreate = new List<Item>();
            IList<Item> updatedOldItems = new List<Item>();
            IList<Item> updatedNewItems = new List<Item>();
            IList<Item> itemsToDelete = new List<Item>();

            foreach (Item newItem in newItems.Keys)
            {
                if (oldItemsDict.ContainsKey(newItem.Id))
                {
                    updatedOldItems.Add(oldItemsDict[newItem.Id]);
                    updatedNewItems.Add(newItem);
                }
                else
                {
                    itemsToCreate.Add(newItem);
                }
            }

            foreach (Item oldItem in oldItemsDict.Values)
            {
                if (!newItemsDict.ContainsKey(oldItem.Id))
                {
                    itemsToDelete.Add(oldItem);
                    log.DebugFormat("{0} to delete", oldItem);
                }
            }

            // Creates run before updates and deletes, and each call may receive an empty list.
            dataStoreManager.Item.CreateItems(itemsToCreate);
            dataStoreManager.Item.UpdateItems(updatedOldItems, updatedNewItems);
            dataStoreManager.Item.DeleteItems(itemsToDelete);
        }
        #endregion

        #region GetFolder

        /// <summary>
        /// Returns whatever the manager finds for this Id in the cached tree.
        /// </summary>
        private BoxnetFolder GetFolder(long folderId)
        {
            return folderStructureManager.GetFolder(folderId);
        }
        #endregion

        #endregion

        #endregion
    }
}
