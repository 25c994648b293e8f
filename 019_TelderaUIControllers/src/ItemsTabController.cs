/*
 * Drives the sidebar tab that lists files, mails or contacts, showing one item type at a time and
 * filling that type's list view from the data store. A caller sets a main filter and an optional
 * default filter through ShowItems, and RefreshViewItems then preloads the results of both on a
 * background thread into two cached lists guarded by dataQueryLockObject. Each change of search
 * text goes through ReinitializeHeader. If the needed cached list is loaded, it filters that list
 * in memory; if not, it runs a data store query capped at 1000 items on a thread and marshals the
 * result back through the sidebar's BeginInvoke. The nested manager routes every list operation to
 * the list view of the selected type, and the SearchFilterType mode decides which of the two
 * filters a typed search runs in.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Search;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.UI.Resources;
using Teldera.Utility;
using View = Teldera.UI.Framework.View;

#endregion

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The ItemsTabController binds data to the ItemsTabControl.
    /// </summary>
    public class ItemsTabController : BaseController
    {
        /// <summary>
        /// The name of the ItemsTabController.
        /// </summary>
        public const string NAME = "ItemsTabController";
        /// <summary>
        /// The key of the item list's tab in the sidebar's tab control.
        /// </summary>
        public const string PAGE_KEY = "LibraryTabPageItems";
        /// <summary>
        /// The key of the tab that lists the files.
        /// </summary>
        public const string FileItemsTabKey = PAGE_KEY;
        /// <summary>
        /// Results are sorted by the column that SimpleSearchQuery maps to PrintName, in ascending
        /// order. Preloading and asynchronous searches both use this sort, so cached and queried
        /// lists arrive in the same order.
        /// </summary>
        private static readonly string ItemSortProperty = SimpleSearchQuery.GetColumnName(ItemProperty.PrintName);
        private static readonly SearchOption.Order ItemSortOrder = SearchOption.Order.Ascending;
        /// <summary>
        /// Passed to the base constructor as the names of required controllers; the array is empty,
        /// so no other controller is named.
        /// </summary>
        private static readonly string[] MandantoryControllers = new string[0];

        private static readonly ILog log = LogManager.GetLogger(typeof(ItemsTabController));
        /// <summary>
        /// Guards defaultViewItemsList, queryViewItemsList and preloadGeneration, which the preload
        /// thread writes and the UI code reads.
        /// </summary>
        private readonly object dataQueryLockObject = new object();
        private readonly DataStoreManager dataStoreManager;
        private readonly SearchTextBox searchTextBox;
        private readonly GenericViewItemsManager viewItemsManager;
        private ItemsTabControl itemsTabControl;
        /// <summary>
        /// Preloaded view items for queryViewItemsFilterQuery, the main filter. It is null until
        /// the preload of the current refresh publishes it, and it is searched in every mode except
        /// FilteredByTab.
        /// </summary>
        private IList<BaseSectionViewItem> defaultViewItemsList;

        /// <summary>
        /// Preloaded view items for defaultViewItemsFilterQuery. It stays null when there is no
        /// default filter, and it is the list searched in FilteredByTab mode.
        /// </summary>
        private IList<BaseSectionViewItem> queryViewItemsList;

        /// <summary>
        /// The main filter from the last ShowItems call, always combined by AND with the
        /// restriction to the selected item type's collection.
        /// </summary>
        private ISearchQuery queryViewItemsFilterQuery;
        private string queryViewItemsFilterQueryCaption;

        /// <summary>
        /// Image given to the last ShowItems call. When it is null the header image is left
        /// unchanged, and a non-null value also lets the search icon replace it while searching.
        /// </summary>
        private Image headerImage;

        /// <summary>
        /// The default filter from the last ShowItems call, combined by AND with the collection
        /// restriction. Without a default filter it is the bare collection restriction.
        /// </summary>
        private ISearchQuery defaultViewItemsFilterQuery;
        private string defaultViewItemsFilterQueryCaption;
        /// <summary>
        /// Number of asynchronous searches started but not yet handled by AsyncSearchCompleted;
        /// PerformAsyncSearch increments it and the completion decrements it.
        /// </summary>
        private int runningSearchCount;
        /// <summary>
        /// How many of the still-running asynchronous searches were overtaken by a synchronous
        /// search; their results are dropped when they complete.
        /// </summary>
        private int supersededSearchCount;
        /// <summary>
        /// Incremented by each RefreshViewItems call, so a preload thread can tell whether a newer
        /// refresh has started since it was launched.
        /// </summary>
        private int preloadGeneration;

        /// <summary>
        /// Search text as it stood after the previous completed text change. Comparing it with the
        /// current text detects the switch between an empty and a non-empty search.
        /// </summary>
        private string savedSearchString = string.Empty;
        private SearchFilterType searchFilterType;
        /// <summary>
        /// True when the last ShowItems call had no main filter; the drag-in tip is never shown in
        /// that case.
        /// </summary>
        private bool showsAllItems = true;
        /// <summary>
        /// Last decision of UpdateDragInTips; the drag handlers restore the tip to this value after
        /// a drag leaves or drops.
        /// </summary>
        private bool showDefaultTip;
        private EventHandler<RequestViewItemPropertiesEventArgs> requestViewItemPropertiesEventHandler;
        private EventHandler<RequestDragInTipsEventArgs> requestDragInTipsEventHandler;
        private EventHandler<RequestSearchQueryEventArgs> requestSearchQueryEventHandler;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataStoreManager">The DataStoreManager to use</param>
        public ItemsTabController(DataStoreManager dataStoreManager)
            : base(NAME, MandantoryControllers)
        {
            // Throws for a null manager before any control is created.
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");

            this.dataStoreManager = dataStoreManager;
            // The tab control is built here rather than in Init, so the list view properties and
            // the manager below exist as soon as the constructor returns.
            itemsTabControl = new ItemsTabControl { Dock = DockStyle.Fill };
            searchTextBox = itemsTabControl.SearchTextBox;
            // The manager binds each list view to its sorted list and selects File, which
            // GetDefaultViewItemsFilterQuery below relies on.
            viewItemsManager = new GenericViewItemsManager(itemsTabControl);

            // Until ShowItems is called, the query only restricts to the collection of the
            // initially selected item type, which the manager's constructor sets to File.
            queryViewItemsFilterQuery = GetDefaultViewItemsFilterQuery();
        }

        /// <summary>
        /// This event is raised after ViewItems have been created from Items.
        /// </summary>
        public event EventHandler<RequestViewItemPropertiesEventArgs> RequestViewItemProperties
        {
            // Adds a handler without a lock. The combined delegate is built from a snapshot and
            // stored only if the field still holds that snapshot; if another thread changed the
            // field in between, CompareExchange returns the newer value and the loop retries with
            // it.
            add
            {
                EventHandler<RequestViewItemPropertiesEventArgs> handler = requestViewItemPropertiesEventHandler;
                EventHandler<RequestViewItemPropertiesEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<RequestViewItemPropertiesEventArgs>) Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref requestViewItemPropertiesEventHandler, newHandler, comparand);
                } while (handler != comparand);
            }
            // Removal mirrors add, retrying until the field is swapped away from the exact
            // snapshot that Delegate.Remove was applied to.
            remove
            {
                EventHandler<RequestViewItemPropertiesEventArgs> handler = requestViewItemPropertiesEventHandler;
                EventHandler<RequestViewItemPropertiesEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<RequestViewItemPropertiesEventArgs>) Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref requestViewItemPropertiesEventHandler, newHandler, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// This event is thrown when the DragInTips need update it's information.
        /// </summary>
        public event EventHandler<RequestDragInTipsEventArgs> RequestDragInTips
        {
            // Same compare-and-swap loop as RequestViewItemProperties, retried until no other
            // thread changed the field between snapshot and swap.
            add
            {
                EventHandler<RequestDragInTipsEventArgs> handler = requestDragInTipsEventHandler;
                EventHandler<RequestDragInTipsEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<RequestDragInTipsEventArgs>) Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref requestDragInTipsEventHandler, newHandler, comparand);
                } while (handler != comparand);
            }
            // Removal uses the same retry loop as add.
            remove
            {
                EventHandler<RequestDragInTipsEventArgs> handler = requestDragInTipsEventHandler;
                EventHandler<RequestDragInTipsEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<RequestDragInTipsEventArgs>) Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref requestDragInTipsEventHandler, newHandler, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// This event is raised when a search query for the current search text is needed.
        /// </summary>
        public event EventHandler<RequestSearchQueryEventArgs> RequestSearchQuery
        {
            // Same compare-and-swap loop as the other two events.
            add
            {
                EventHandler<RequestSearchQueryEventArgs> handler = requestSearchQueryEventHandler;
                EventHandler<RequestSearchQueryEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<RequestSearchQueryEventArgs>) Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref requestSearchQueryEventHandler, newHandler, comparand);
                } while (handler != comparand);
            }
            // Removal retries until the swap succeeds against the snapshot it was computed from.
            remove
            {
                EventHandler<RequestSearchQueryEventArgs> handler = requestSearchQueryEventHandler;
                EventHandler<RequestSearchQueryEventArgs> comparand;
                do
                {
                    comparand = handler;
                    var newHandler = (EventHandler<RequestSearchQueryEventArgs>) Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref requestSearchQueryEventHandler, newHandler, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// The FileListView that displays the available files.
        /// </summary>
        public FileListView FileItemsView
        {
            get
            {
                return itemsTabControl.FileListView;
            }
        }

        /// <summary>
        /// The MailListView that displays the available mails.
        /// </summary>
        public MailListView MailItemsView
        {
            get
            {
                return itemsTabControl.MailListView;
            }
        }

        /// <summary>
        /// The ContactListView that displays the available contacts.
        /// </summary>
        public ContactListView ContactListView
        {
            get
            {
                return itemsTabControl.ContactListView;
            }
        }

        /// <summary>
        /// Initializes this controller.
        /// </summary>
        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            // The base controller is initialized before any handler is attached.
            base.Init(model, view, controllers);

            // Searching is driven only by the ghost text box's TextChangeCompleted event.
            searchTextBox.GhostIconTextBox.TextChangeCompleted += SearchTextBoxSingleTextChangeCompletedEventHandler;

            // The tab is registered under the key that the title, subtitle and link handlers
            // compare with ActiveTabKey; its activation callback does nothing.
            view.Sidebar.TabControl.AddTab((o, e) => { }, itemsTabControl, "LibraryTabPageItems");
            view.Sidebar.TabControl.ActiveTabChanged += ActiveTabChangedEventHandler;
            view.Sidebar.TabControl.HeaderLinkLabel.LinkClicked += HeaderLinkLabelLinkClickedEventHandler;
            // Mouse wheel events on the sidebar are forwarded to the shown list by
            // SidebarMouseWheelHandler.
            view.Sidebar.MouseWheel += SidebarMouseWheelHandler;
            // Only the file list view takes part in drag and drop, which matches UpdateDragInTips
            // showing the tip only for files.
            FileItemsView.DragEnter += ItemsDragEnterHandler;
            FileItemsView.DragLeave += ItemsDragLeave;
            FileItemsView.DragDrop += ItemsDragDrop;
        }

        /// <summary>
        /// Disposes the controller.
        /// </summary>
        public override void Dispose()
        {
            // Handlers are detached and the tab is removed only on the first Dispose; base.Dispose
            // is called every time.
            if (!Disposed)
            {
                View.Sidebar.TabControl.ActiveTabChanged -= ActiveTabChangedEventHandler;
                View.Sidebar.TabControl.HeaderLinkLabel.LinkClicked -= HeaderLinkLabelLinkClickedEventHandler;
                View.Sidebar.TabControl.RemoveTab("LibraryTabPageItems");
                searchTextBox.GhostIconTextBox.TextChangeCompleted -= SearchTextBoxSingleTextChangeCompletedEventHandler;

                View.Sidebar.MouseWheel -= SidebarMouseWheelHandler;
                FileItemsView.DragEnter -= ItemsDragEnterHandler;
                FileItemsView.DragLeave -= ItemsDragLeave;
                FileItemsView.DragDrop -= ItemsDragDrop;
            }

            base.Dispose();
        }

        /// <summary>
        /// Shows all  Items.
        /// </summary>
        /// <param name="caption">The caption of the TabPage (if null the current caption is use)</param>
        /// <param name="headerImage">The HeaderImage of the TabPage (if null the current HeaderImage is use)</param>
        /// <param name="resetSearchText">Whether to reset the searchTextBox</param>
        public void ShowAllItems(string caption, Image headerImage, bool resetSearchText)
        {
            // Passing null for both filters makes showsAllItems true and sets the mode to
            // NoDefaultFilter.
            ShowItems(null, caption, headerImage, null, null, resetSearchText);
        }

        /// <summary>
        /// Shows the files that fit the filterQuery or all files if filterQuery is null.
        /// </summary>
        /// <param name="filterQuery">The actual filter</param>
        /// <param name="caption">The caption of the TabPage (if null the current caption is use)</param>
        /// <param name="headerImage">The HeaderImage of the TabPage (if null the current HeaderImage is use)</param>
        /// <param name="defaultFilterQuery">A filter that is use if the user has done no search.</param>
        /// <param name="defaultFilterCaption">The caption that is displayed on the headerLinkLabel if the user can filter on the results.</param>
        /// <param name="resetSearchText">Whether to reset the searchTextBox</param>
        /// <remarks>If defaultFilterQuery is the same instance as filterQuery it is ignored.</remarks>
        public void ShowItems(ISearchQuery filterQuery, string caption, Image headerImage, ISearchQuery defaultFilterQuery, string defaultFilterCaption, bool resetSearchText)
        {
            // Defaults to the file list.
            ShowItems(filterQuery, caption, headerImage, defaultFilterQuery, defaultFilterCaption, resetSearchText, ItemType.File);
        }

        /// <summary>
        /// Shows the files that fit the filterQuery or all files if filterQuery is null.
        /// </summary>
        /// <param name="filterQuery">The actual filter</param>
        /// <param name="caption">The caption of the TabPage (if null the current caption is use)</param>
        /// <param name="headerImage">The HeaderImage of the TabPage (if null the current HeaderImage is use)</param>
        /// <param name="defaultFilterQuery">A filter that is use if the user has done no search.</param>
        /// <param name="defaultFilterCaption">The caption that is displayed on the headerLinkLabel if the user can filter on the results.</param>
        /// <param name="resetSearchText">Whether to reset the searchTextBox</param>
        /// <param name="itemType">The <see cref="ItemType"/></param>
        /// <remarks>If defaultFilterQuery is the same instance as filterQuery it is ignored.</remarks>
        public void ShowItems(ISearchQuery filterQuery, string caption, Image headerImage, ISearchQuery defaultFilterQuery, string defaultFilterCaption, bool resetSearchText, ItemType itemType)
        {
            // When the same instance is given as both filters, the default is dropped. The mode
            // then becomes NoDefaultFilter and no second list is preloaded.
            if (ReferenceEquals(filterQuery, defaultFilterQuery))
            {
                defaultFilterQuery = null;
            }

            showsAllItems = filterQuery == null;

            // This must run before the collection restrictions below are built, because
            // GetDefaultViewItemsFilterQuery reads the newly selected type. For example, after
            // selecting Mail the restriction is Collection equal to the text of ItemType.Mail.
            viewItemsManager.SelectItemType(itemType);

            // A given filter is narrowed by AND with the collection restriction. Without a filter
            // only the restriction applies, so every item of the selected type is listed.
            queryViewItemsFilterQuery = filterQuery != null ? new CompositeSearchQuery(CompositionType.And, filterQuery, GetDefaultViewItemsFilterQuery()) : GetDefaultViewItemsFilterQuery();
            queryViewItemsFilterQueryCaption = caption;
            this.headerImage = headerImage;

            defaultViewItemsFilterQuery = defaultFilterQuery != null ? new CompositeSearchQuery(CompositionType.And, defaultFilterQuery, GetDefaultViewItemsFilterQuery()) : GetDefaultViewItemsFilterQuery();
            defaultViewItemsFilterQueryCaption = defaultFilterCaption;

            // Both the box and savedSearchString are emptied, so the next typed text counts as the
            // start of a new search.
            if (resetSearchText)
            {
                searchTextBox.GhostIconTextBox.RealText = string.Empty;
                savedSearchString = string.Empty;
            }

            // Without a default filter there is nothing to switch to. With one, the mode is reset
            // to FilteredBySelection only when the search text is reset; otherwise the current
            // mode is kept, so FilteredByTab stays set while a search text remains.
            if (defaultFilterQuery == null)
            {
                searchFilterType = SearchFilterType.NoDefaultFilter;
            }
            else if (resetSearchText)
            {
                searchFilterType = SearchFilterType.FilteredBySelection;
            }

            RefreshViewItems();
        }

        /// <summary>
        /// Query the available Items and reinitialize the ViewItems.
        /// </summary>
        public void RefreshViewItems()
        {
            int generation;
            // Dropping both cached lists and bumping the generation under the lock has two
            // effects. The header update below finds no list and falls back to an asynchronous
            // search, and any preload still running from an earlier refresh will not publish.
            lock (dataQueryLockObject)
            {
                defaultViewItemsList = null;
                queryViewItemsList = null;
                generation = ++preloadGeneration;
            }

            // Called before the preload thread starts, while both lists are null, so the first
            // display of a refresh always comes from PerformAsyncSearch.
            ReinitializeHeader();

            // The preload thread sets no PageSize, unlike PerformAsyncSearch. It reads the filter
            // fields and searchFilterType when it runs, not when it is started.
            new Thread(
                delegate()
                {
                    var searchOption = new SearchOption
                    {
                        SortBy = ItemSortProperty,
                        SortOrder = ItemSortOrder
                    };
                    // Results of the main filter go into the list named default, and results of
                    // the default filter into the list named query; ReinitializeHeader reads them
                    // in this crossed pairing. PreProcessItems raises RequestViewItemProperties
                    // here, on the background thread.
                    IList<BaseSectionViewItem> tmpDefaultViewItemsList = PreProcessItems(dataStoreManager.Item.GetItems(queryViewItemsFilterQuery, searchOption));
                    // The second query is skipped when there is no default filter, which leaves
                    // that list null.
                    IList<BaseSectionViewItem> tmpQueryViewItemsList = searchFilterType != SearchFilterType.NoDefaultFilter ? PreProcessItems(dataStoreManager.Item.GetItems(defaultViewItemsFilterQuery, searchOption)) : null;

                    // Both lists are published together under the lock, so a reader never sees one
                    // new list paired with one old list. Lists of an older refresh are dropped.
                    lock (dataQueryLockObject)
                    {
                        // For example, a refresh started as generation 5 finds preloadGeneration
                        // at 6 if another refresh began meanwhile, and its lists are discarded.
                        if (generation == preloadGeneration)
                        {
                            defaultViewItemsList = tmpDefaultViewItemsList;
                            queryViewItemsList = tmpQueryViewItemsList;
                        }
                    }
                }
                ).Start();
        }

        /// <summary>
        /// Raises the RequestViewItemProperties event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnRequestViewItemProperties(RequestViewItemPropertiesEventArgs e)
        {
            // Throws for null arguments. Handlers run on the calling thread, which is a background
            // thread when this is reached through PreProcessItems.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (requestViewItemPropertiesEventHandler != null)
            {
                requestViewItemPropertiesEventHandler(this, e);
            }
        }

        /// <summary>
        /// Raises the RequestDragInTips event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnRequestDragInTips(RequestDragInTipsEventArgs e)
        {
            // Throws for null arguments; subscribers may fill, hide or leave the tip through the
            // arguments they receive.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (requestDragInTipsEventHandler != null)
            {
                requestDragInTipsEventHandler(this, e);
            }
        }

        /// <summary>
        /// Raises the RequestSearchQuery event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnRequestSearchQuery(RequestSearchQueryEventArgs e)
        {
            // Throws for null arguments; a subscriber can set SearchQuery on the arguments, and
            // leaving it null selects the name fallback in ReinitializeHeader.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (requestSearchQueryEventHandler != null)
            {
                requestSearchQueryEventHandler(this, e);
            }
        }

        private string GetSearchText()
        {
            return searchTextBox.GhostIconTextBox.RealText;
        }

        /// <summary>
        /// Builds a new restriction to the collection named after the selected item type on each
        /// call, so the result depends on the last SelectItemType.
        /// </summary>
        private ISearchQuery GetDefaultViewItemsFilterQuery()
        {
            return new SimpleSearchQuery(ItemProperty.Collection, ComparisonType.Equal, viewItemsManager.SelectedItemType.ToString());
        }

        private void UpdateDragInTips()
        {
            // The tip is shown only for a filtered file list that ended up empty and is not being
            // searched in the default filter. An empty filtered list, or a search in the main
            // filter with no hits, both qualify.
            showDefaultTip = !showsAllItems && viewItemsManager.SelectedItemType == ItemType.File && viewItemsManager.ItemsCount == 0 && searchFilterType != SearchFilterType.FilteredByTab;
            if (showDefaultTip == true)
            {
                // Subscribers can fill the tip themselves through IsHandled, suppress it through
                // ShouldHideDragInTips, or ask for the folder wording through IsFolder.
                var eventArgs = new RequestDragInTipsEventArgs(itemsTabControl.DragInTips);
                OnRequestDragInTips(eventArgs);
                if (eventArgs.ShouldHideDragInTips == true)
                {
                    showDefaultTip = false;
                }
                else if (eventArgs.IsHandled == false)
                {
                    // Default image and texts, worded for a folder when IsFolder is true and for a
                    // single item otherwise.
                    itemsTabControl.DragInTips.DragDocumentPictureBox.Image = DragInTipsImages.DragDocument;
                    itemsTabControl.DragInTips.TipsLabel.Text = eventArgs.IsFolder == true ? "Ziehen Sie den Ordner hier hin" : "Ziehen Sie den Artikel hier hin";
                    itemsTabControl.DragInTips.DetailTipsLabel.Text = eventArgs.IsFolder == true ? "Legen Sie einen neuen Ordner unter Bilder an und ziehen Sie den Ordner hier hin" : "Ziehen Sie eine Datei aus dem Explorer oder einen Artikel aus den Suchergebnissen hier hin";
                }
            }

            // Applied even when the tip stays hidden, so a tip left from an earlier result is
            // removed.
            itemsTabControl.DragInTips.Visible = showDefaultTip;
        }

        private void ReinitializeHeader()
        {
            ReinitializeTitleAndHeaderImage();

            IList<BaseSectionViewItem> selectedViewItems;
            ISearchQuery searchQuery = null;
            // A search query is built only for non-empty text; empty text leaves searchQuery null,
            // which later means no narrowing.
            if (GetSearchText().Length > 0)
            {
                var requestSearchQueryEventArgs = new RequestSearchQueryEventArgs(GetSearchText());
                OnRequestSearchQuery(requestSearchQueryEventArgs);

                // Subscribers may supply the query. Otherwise the fallback matches names
                // containing the text with LIKE wildcards escaped, so typing abc gives % plus the
                // escaped abc plus %.
                searchQuery = requestSearchQueryEventArgs.SearchQuery ?? new SimpleSearchQuery(ItemProperty.Name, ComparisonType.Like, '%' + SimpleSearchQuery.EscapeLikeValue(GetSearchText()) + '%');
            }

            lock (dataQueryLockObject)
            {
                // FilteredByTab searches the list preloaded for the default filter, and every
                // other mode searches the list for the main filter. The read is under the lock
                // because the preload thread publishes both fields together.
                selectedViewItems = searchFilterType == SearchFilterType.FilteredByTab ? queryViewItemsList : defaultViewItemsList;
            }

            // A null list means the preload for this refresh has not finished, so the data store
            // is queried with the matching filter instead.
            if (selectedViewItems == null)
            {
                PerformAsyncSearch(searchQuery, searchFilterType == SearchFilterType.FilteredByTab ? defaultViewItemsFilterQuery : queryViewItemsFilterQuery);
            }
            else
            {
                PerformSearch(searchQuery, selectedViewItems);
            }

            // The search text becomes the highlight keyword of every row in the shown list, also
            // when it is empty.
            viewItemsManager.SetFilterText(GetSearchText());
        }

        private void PerformAsyncSearch(ISearchQuery searchQuery, ISearchQuery viewItemsSearchQuery)
        {
            SearchOption searchOption;
            log.DebugFormat("Starting asynchronous search...");

            // The user's search narrows the tab's filter by AND; without search text the tab's
            // filter is used alone.
            var internalQuery = searchQuery != null ? new CompositeSearchQuery(CompositionType.And, viewItemsSearchQuery, searchQuery) : viewItemsSearchQuery;
            log.DebugFormat("QueryString = {0}", internalQuery != null ? internalQuery.ToSqlClause() : "null");

            // Counted before the worker starts, so AsyncSearchCompleted can tell how many searches
            // are still outstanding.
            runningSearchCount++;
            // The list is hidden and a loading image shown until AsyncSearchCompleted restores
            // them. Meanwhile the header link is emptied and given a zero-length link area.
            viewItemsManager.SetVisibilityForSelectedType(false);
            itemsTabControl.LoadingPictureBox.Visible = true;
            View.Sidebar.TabControl.HeaderLinkLabel.Text = string.Empty;
            View.Sidebar.TabControl.HeaderLinkLabel.LinkArea = new LinkArea(0, 0);

            new Thread(
                delegate()
                {
                    // PageSize limits the query to 1000 items, the same cap that the in-memory
                    // search and the count text use.
                    searchOption = new SearchOption
                    {
                        PageSize = 1000,
                        SortBy = ItemSortProperty,
                        SortOrder = ItemSortOrder
                    };
                    IList<Item> result = dataStoreManager.Item.GetItems(internalQuery, searchOption);
                    IList<BaseSectionViewItem> viewItems = PreProcessItems(result);
                    log.DebugFormat("Asynchronous search done...");

                    // The completion is marshalled to the sidebar's UI thread with BeginInvoke,
                    // which does not wait for it to run.
                    View.Sidebar.BeginInvoke(new AddDataStoreItemsAndViewItemsDelegate(AsyncSearchCompleted), new object[] { result, viewItems });
                }
                ).Start();
        }

        private void PerformSearch(ISearchQuery searchQuery, IList<BaseSectionViewItem> baseViewItems)
        {
            log.DebugFormat("Starting synchronous search...");
            // Results of asynchronous searches still running are older than this search.
            supersededSearchCount = runningSearchCount;

            const int maxResultCount = 1000;
            // resultCount is tested before it is decremented, so at most 1000 items are added. The
            // 1000th match sees 1 and is added; the 1001st sees 0 and ends the loop.
            int resultCount = maxResultCount;
            // Clears all three sorted lists, not only the selected one. List events stay suspended
            // while items are added, until ResumeEvents.
            viewItemsManager.Clear();
            viewItemsManager.SuspendEvents();

            foreach (BaseSectionViewItem viewItem in baseViewItems)
            {
                // A null query keeps every item; otherwise each item is tested in memory against
                // its data store item.
                if (searchQuery == null || searchQuery.IsQuerySatisfied(viewItem.DataStoreItem))
                {
                    if (resultCount-- <= 0)
                    {
                        break;
                    }

                    viewItemsManager.AddViewItem(viewItem);
                }
            }

            viewItemsManager.ResumeEvents();
            log.DebugFormat("Synchronous search done...");
            
            // The subtitle and the drag-in tip depend on the new item count, so they run after the
            // list is filled.
            ReinitializeSubTitle();
            UpdateDragInTips();
        }

        /// <summary>
        /// Creates one view item per data store item, in list order, using the type selected at
        /// call time. Subscribers then set properties on the whole batch before it is returned;
        /// this may run on a background thread.
        /// </summary>
        private IList<BaseSectionViewItem> PreProcessItems(IList<Item> items)
        {
            var viewItems = new List<BaseSectionViewItem>();
            for (int i = 0; i < items.Count; i++)
            {
                viewItems.Add(viewItemsManager.CreateViewItem(items[i]));
            }

            OnRequestViewItemProperties(new RequestViewItemPropertiesEventArgs(viewItems, viewItemsManager.SelectedItemType));
            return viewItems;
        }

        private void ReinitializeTitleAndHeaderImage()
        {
            // Header changes apply only while the items tab is the active tab.
            if (View.Sidebar.TabControl.ActiveTabKey == "LibraryTabPageItems")
            {
                if (GetSearchText().Length == 0)
                {
                    // With no search, the black header shows the caption and image given to
                    // ShowItems; a null caption or image leaves the current one.
                    View.Sidebar.TabControl.HeaderBrush = CustomDrawTabControl.BlackHeaderBrush;
                    if (headerImage != null)
                    {
                        View.Sidebar.TabControl.HeaderImage = headerImage;
                    }

                    if (queryViewItemsFilterQueryCaption != null)
                    {
                        View.Sidebar.TabControl.Title = queryViewItemsFilterQueryCaption;
                    }
                }
                else
                {
                    // While searching, the header turns blue and the title names the filter being
                    // searched: the default filter's caption in FilteredByTab mode, the main
                    // caption otherwise.
                    View.Sidebar.TabControl.HeaderBrush = CustomDrawTabControl.BlueHeaderBrush;
                    // The search icon replaces the header image only if ShowItems was given an
                    // image.
                    if (headerImage != null)
                    {
                        View.Sidebar.TabControl.HeaderImage = ItemsTabResources.Search;
                    }

                    if (searchFilterType == SearchFilterType.FilteredByTab)
                    {
                        if (defaultViewItemsFilterQueryCaption != null)
                        {
                            View.Sidebar.TabControl.Title = string.Format("Suche in {0}", defaultViewItemsFilterQueryCaption);
                        }
                    }
                    else if (queryViewItemsFilterQueryCaption != null)
                    {
                        View.Sidebar.TabControl.Title = string.Format("Suche in {0}", queryViewItemsFilterQueryCaption);
                    }
                }
            }
        }

        private void ReinitializeSubTitle()
        {
            CustomDrawTabControl tabControl = View.Sidebar.TabControl;
            if (tabControl.ActiveTabKey == "LibraryTabPageItems")
            {
                string countText = viewItemsManager.GetItemsCountText();
                // With search text and a default filter, the subtitle tells where the hits were
                // found. The header link shows the caption of the other filter, the one a click
                // switches to; in FilteredByTab mode that is the main caption.
                if (GetSearchText().Length > 0 && searchFilterType != SearchFilterType.NoDefaultFilter)
                {
                    tabControl.SubTitle = countText + (searchFilterType == SearchFilterType.FilteredByTab ? " gefunden" : " in dieser Kategorie gefunden");
                    string filterText = searchFilterType == SearchFilterType.FilteredByTab ? queryViewItemsFilterQueryCaption : defaultViewItemsFilterQueryCaption;
                    tabControl.HeaderLinkLabel.Text = filterText;
                    // The link area spans the whole caption; a six-letter caption gives a range
                    // from 0 to 6.
                    tabControl.HeaderLinkLabel.LinkArea = new LinkArea(0, filterText.Length);
                }
                else
                {
                    // Otherwise only the count is shown and the link text is emptied.
                    tabControl.SubTitle = countText;
                    tabControl.HeaderLinkLabel.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// The mode changes only at the edges of a search. Clearing the text returns to
        /// FilteredBySelection, and typing into an empty box starts in FilteredByTab. Edits between
        /// two non-empty texts keep whatever mode the user chose with the header link.
        /// </summary>
        private void SearchTextBoxSingleTextChangeCompletedEventHandler(object sender, EventArgs e)
        {
            if (searchFilterType != SearchFilterType.NoDefaultFilter)
            {
                if (savedSearchString.Length > 0 && GetSearchText().Length == 0)
                {
                    searchFilterType = SearchFilterType.FilteredBySelection;
                }
                else if (savedSearchString.Length == 0 && GetSearchText().Length > 0)
                {
                    searchFilterType = SearchFilterType.FilteredByTab;
                }
            }

            ReinitializeHeader();
            // Saved after ReinitializeHeader, so the next call compares against this text.
            savedSearchString = GetSearchText();
        }

        /// <summary>
        /// Switching tabs recomputes the subtitle, since it is only written while the items tab is
        /// active.
        /// </summary>
        private void ActiveTabChangedEventHandler(object sender, EventArgs e)
        {
            ReinitializeSubTitle();
        }

        private void HeaderLinkLabelLinkClickedEventHandler(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Toggles between searching the main filter and the default filter, but only while a
            // search with a default filter is running on this tab. ReinitializeHeader then reruns
            // the search in the other list.
            if (View.Sidebar.TabControl.ActiveTabKey == "LibraryTabPageItems" && GetSearchText().Length > 0 && searchFilterType != SearchFilterType.NoDefaultFilter)
            {
                searchFilterType = searchFilterType == SearchFilterType.FilteredByTab ? SearchFilterType.FilteredBySelection : SearchFilterType.FilteredByTab;
                ReinitializeHeader();
            }
        }

        private void SidebarMouseWheelHandler(object sender, MouseEventArgs e)
        {
            // Forwarded only when the tab is visible and the mouse is over it, so scrolling
            // elsewhere in the sidebar does not move this list.
            if (itemsTabControl.Visible == true && SidebarForm.ContainsMousePosition(itemsTabControl))
            {
                viewItemsManager.SendMouseWheelEvent(e);
            }
        }
        
        private void ItemsDragEnterHandler(object sender, DragEventArgs e)
        {
            // The tip is hidden while a drag is over the file list and restored from
            // showDefaultTip when the drag leaves or drops.
            itemsTabControl.DragInTips.Visible = false;
        }

        private void ItemsDragLeave(object sender, EventArgs e)
        {
            itemsTabControl.DragInTips.Visible = showDefaultTip;
        }

        private void ItemsDragDrop(object sender, DragEventArgs e)
        {
            itemsTabControl.DragInTips.Visible = showDefaultTip;
        }

        #region AsyncSearchCompleted

        /// <summary>
        /// Runs on the UI thread and lowers the running count on each completion. If a synchronous
        /// search superseded this result, it is dropped and the loading image is removed once none
        /// is outstanding. Otherwise only the completion that leaves no search running applies its
        /// result. With two searches running, the first to finish brings the count to 1 and is
        /// dropped; the second brings it to 0 and fills the list.
        /// </summary>
        private void AsyncSearchCompleted(IList<Item> dataStoreItems, IList<BaseSectionViewItem> viewItems)
        {
            runningSearchCount--;
            if (supersededSearchCount > 0)
            {
                supersededSearchCount--;
                if (runningSearchCount == 0)
                {
                    itemsTabControl.LoadingPictureBox.Visible = false;
                    viewItemsManager.SetVisibilityForSelectedType(true);
                }

                return;
            }

            if (runningSearchCount == 0)
            {
                // Keeps only those selections whose data store items are among the new results,
                // before the list is rebuilt.
                viewItemsManager.AddDataStoreItems(dataStoreItems);

                const int maxResultCount = 1000;
                int resultCount = maxResultCount;
                viewItemsManager.SuspendEvents();
                viewItemsManager.Clear();
                foreach (BaseSectionViewItem viewItem in viewItems)
                {
                    // Same check-then-decrement cap as PerformSearch, so at most 1000 view items
                    // are added.
                    if (resultCount-- <= 0)
                    {
                        break;
                    }

                    viewItemsManager.AddViewItem(viewItem);
                }

                viewItemsManager.ResumeEvents();

                ReinitializeSubTitle();
                itemsTabControl.LoadingPictureBox.Visible = false;
                viewItemsManager.SetVisibilityForSelectedType(true);
                UpdateDragInTips();
            }
        }

        #endregion

        #region Nested type: SearchFilterType

        private enum SearchFilterType
        {
            /// <summary>
            /// No default filter was given: a search always uses the main filter and the header
            /// link stays empty.
            /// </summary>
            NoDefaultFilter,

            /// <summary>
            /// A search runs in the main filter given to ShowItems.
            /// </summary>
            FilteredBySelection,

            /// <summary>
            /// A search runs in the default filter; this mode is set when typing starts in an empty
            /// search box.
            /// </summary>
            FilteredByTab
        }

        #endregion

        #region Nested type: AddDataStoreItemsAndViewItemsDelegate

        /// <summary>
        /// Matches the signature of AsyncSearchCompleted, so that method can be passed to
        /// BeginInvoke.
        /// </summary>
        private delegate void AddDataStoreItemsAndViewItemsDelegate(IList<Item> dataStoreItems, IList<BaseSectionViewItem> viewItems);

        #endregion

        #region Nested type: GenericViewItemsManager

        /// <summary>
        /// This wraps the three list views and their sorted bound lists. Every call acts only on
        /// the list of the selected item type.
        /// </summary>
        private sealed class GenericViewItemsManager
        {
            private readonly FileListView fileListView;
            private readonly MailListView mailListView;
            private readonly ContactListView contactListView;

            /// <summary>
            /// One sorted bindable list per item type, each bound as the DataSource of its list
            /// view; contacts use their own comparer.
            /// </summary>
            private readonly SortedBindableList<FileViewItem> sortedFileViewItems = new SortedBindableList<FileViewItem>(new BaseSectionViewItemComparer<FileViewItem>());
            private readonly SortedBindableList<MailViewItem> sortedMailViewItems = new SortedBindableList<MailViewItem>(new BaseSectionViewItemComparer<MailViewItem>());
            private readonly SortedBindableList<ContactViewItem> sortedContactViewItems = new SortedBindableList<ContactViewItem>(new ContactViewItemComparer());

            private ItemType selectedItemType;

            public GenericViewItemsManager(ItemsTabControl itemsTabControl)
            {
                fileListView = itemsTabControl.FileListView;
                fileListView.DataSource = sortedFileViewItems;

                mailListView = itemsTabControl.MailListView;
                mailListView.DataSource = sortedMailViewItems;

                contactListView = itemsTabControl.ContactListView;
                contactListView.DataSource = sortedContactViewItems;

                // Starts on File, so the file list view is the only visible one.
                SelectItemType(ItemType.File);
            }

            public ItemType SelectedItemType
            {
                get
                {
                    return selectedItemType;
                }
            }

            public void SelectItemType(ItemType selectedItemType)
            {
                // Rejects values that are not defined ItemType constants, then shows only the list
                // view of the selected type.
                ArgumentValidator.ValidateEnumConstant(selectedItemType, "selectedItemType");

                this.selectedItemType = selectedItemType;
                fileListView.Visible = this.selectedItemType == ItemType.File;
                mailListView.Visible = this.selectedItemType == ItemType.Mail;
                contactListView.Visible = this.selectedItemType == ItemType.Contact;
            }

            /// <summary>
            /// Reports whether the selected type's list view is visible, and false for any other
            /// type.
            /// </summary>
            public bool IsAnyItemTypeVisible()
            {
                if (this.selectedItemType == ItemType.File)
                {
                    return fileListView.Visible;
                }
                if (selectedItemType == ItemType.Mail)
                {
                    return mailListView.Visible;
                }
                if (this.selectedItemType == ItemType.Contact)
                {
                    return contactListView.Visible;
                }

                return false;
            }

            /// <summary>
            /// Hides or shows only the selected type's view, as asynchronous searches need; any
            /// other type leaves all views unchanged.
            /// </summary>
            public void SetVisibilityForSelectedType(bool value)
            {
                if (selectedItemType == ItemType.File)
                {
                    fileListView.Visible = value;
                }
                else if (selectedItemType == ItemType.Mail)
                {
                    mailListView.Visible = value;
                }
                else if (selectedItemType == ItemType.Contact)
                {
                    contactListView.Visible = value;
                }
            }

            /// <summary>
            /// Suspend, resume and clear act on all three lists regardless of the selected type.
            /// </summary>
            public void SuspendEvents()
            {
                sortedFileViewItems.SuspendEvents();
                sortedMailViewItems.SuspendEvents();
                sortedContactViewItems.SuspendEvents();
            }

            public void ResumeEvents()
            {
                sortedFileViewItems.ResumeEvents();
                sortedMailViewItems.ResumeEvents();
                sortedContactViewItems.ResumeEvents();
            }

            public void Clear()
            {
                sortedFileViewItems.Clear();
                sortedMailViewItems.Clear();
                sortedContactViewItems.Clear();
            }

            /// <summary>
            /// The as cast gives null when the view item is not of the selected type's class, so
            /// items are expected to come from CreateViewItem under the same selected type.
            /// </summary>
            public void AddViewItem(BaseSectionViewItem viewItem)
            {
                if (this.selectedItemType == ItemType.File)
                {
                    sortedFileViewItems.Add(viewItem as FileViewItem);
                }
                else if (this.selectedItemType == ItemType.Mail)
                {
                    sortedMailViewItems.Add(viewItem as MailViewItem);
                }
                else if (this.selectedItemType == ItemType.Contact)
                {
                    sortedContactViewItems.Add(viewItem as ContactViewItem);
                }
            }

            /// <summary>
            /// Count of the selected type's list, or 0 for any other type.
            /// </summary>
            public int ItemsCount
            {
                get
                {
                    if (selectedItemType == ItemType.File)
                    {
                        return sortedFileViewItems.Count;
                    }
                    if (selectedItemType == ItemType.Mail)
                    {
                        return sortedMailViewItems.Count;
                    }
                    if (this.selectedItemType == ItemType.Contact)
                    {
                        return sortedContactViewItems.Count;
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Below 1000 the exact count is given, with singular wording for exactly one. At 1000,
            /// the cap of both search paths, the text says more than 1000 were found; an empty
            /// string is returned for any other type.
            /// </summary>
            public string GetItemsCountText()
            {
                if (selectedItemType == ItemType.File)
                {
                    if (sortedFileViewItems.Count < 1000)
                    {
                        return sortedFileViewItems.Count != 1 ? string.Format("{0} Dateien gefunden", sortedFileViewItems.Count) : "1 Datei gefunden";
                    }

                    return "Mehr als 1000 Dateien gefunden";
                }
                if (selectedItemType == ItemType.Mail)
                {
                    if (sortedMailViewItems.Count < 1000)
                    {
                        return sortedMailViewItems.Count != 1 ? string.Format("{0} Emails gefunden", sortedMailViewItems.Count) : "1 Email gefunden";
                    }

                    return "Mehr als 1000 E-Mails gefunden";
                }
                if (selectedItemType == ItemType.Contact)
                {
                    if (sortedContactViewItems.Count < 1000)
                    {
                        return sortedContactViewItems.Count != 1 ? string.Format("{0} Kontakte gefunden", sortedContactViewItems.Count) : "1 Kontakt gefunden";
                    }

                    return "Mehr als 1000 Kontakte gefunden";
                }

                return string.Empty;
            }

            /// <summary>
            /// Builds the view item class for the selected type, using the contact image for
            /// contacts, and returns null for any other type.
            /// </summary>
            public BaseSectionViewItem CreateViewItem(Item dataStoreItem)
            {
                if (selectedItemType == ItemType.File)
                {
                    return new FileViewItem(dataStoreItem);
                }
                if (selectedItemType == ItemType.Mail)
                {
                    return new MailViewItem(dataStoreItem);
                }
                if (selectedItemType == ItemType.Contact)
                {
                    return new ContactViewItem(dataStoreItem, ItemsTabResources.Contact);
                }

                return null;
            }

            /// <remarks>
            /// This method is used when the search is executed asynchronously.
            /// Only those selected ViewItems stay selected whose DataStoreItem is contained in the given items.
            /// </remarks>
            public void AddDataStoreItems(IList<Item> items)
            {
                // Each branch collects the currently selected view items whose data store item the
                // new results contain, then replaces the selection with just those.
                if (selectedItemType == ItemType.File)
                {
                    IList<FileViewItem> selectedIndices = new List<FileViewItem>();
                    foreach (FileViewItem viewItem in fileListView.SelectedItems)
                    {
                        if (items.Contains(viewItem.DataStoreItem))
                        {
                            selectedIndices.Add(viewItem);
                        }
                    }

                    fileListView.SelectedItems.Clear();
                    fileListView.SelectedItems.Add(selectedIndices);
                }
                else if (selectedItemType == ItemType.Mail)
                {
                    IList<MailViewItem> selectedIndices = new List<MailViewItem>();
                    foreach (MailViewItem viewItem in mailListView.SelectedItems)
                    {
                        if (items.Contains(viewItem.DataStoreItem))
                        {
                            selectedIndices.Add(viewItem);
                        }
                    }

                    mailListView.SelectedItems.Clear();
                    mailListView.SelectedItems.Add(selectedIndices);
                }
                else if (selectedItemType == ItemType.Contact)
                {
                    IList<ContactViewItem> selectedIndices = new List<ContactViewItem>();
                    foreach (ContactViewItem viewItem in contactListView.SelectedItems)
                    {
                        if (items.Contains(viewItem.DataStoreItem))
                        {
                            selectedIndices.Add(viewItem);
                        }
                    }

                    contactListView.SelectedItems.Clear();
                    contactListView.SelectedItems.Add(selectedIndices);
                }
            }

            /// <summary>
            /// Sets the keyword on the name label of each current row of the selected list view.
            /// </summary>
            public void SetFilterText(string filterText)
            {
                if (selectedItemType == ItemType.File)
                {
                    foreach (FileViewRow item in fileListView.RowCollection)
                    {
                        item.FileNameLabel.KeyWord = filterText;
                    }
                }
                else if (selectedItemType == ItemType.Mail)
                {
                    foreach (MailViewRow item in mailListView.RowCollection)
                    {
                        item.MailLabel.KeyWord = filterText;
                    }
                }
                else if (selectedItemType == ItemType.Contact)
                {
                    foreach (ContactViewRow item in contactListView.RowCollection)
                    {
                        item.ContactNameLabel.KeyWord = filterText;
                    }
                }
            }

            /// <summary>
            /// Passes the wheel event only to the selected type's list view.
            /// </summary>
            public void SendMouseWheelEvent(MouseEventArgs e)
            {
                if (selectedItemType == ItemType.File)
                {
                    fileListView.HandleMouseWheelEvent(e);
                }
                else if (selectedItemType == ItemType.Mail)
                {
                    mailListView.HandleMouseWheelEvent(e);
                }
                else if (selectedItemType == ItemType.Contact)
                {
                    contactListView.HandleMouseWheelEvent(e);
                }
            }
        }

        #endregion
    }
}
