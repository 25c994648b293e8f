/*
 * Drives a sidebar page that shows the crawled Boxnet folder tree and, for the selected folder, a
 * filtered list in the items tab. Crawler, cut/copy/paste and folder-update events funnel into
 * UpdateTree, which marshals to the sidebar's UI thread and rebuilds the tree through
 * BoxFolderView. The rebuild then restores the last selection, the expanded folders and the scroll
 * offset from shared fields. A selection change goes through UpdateTreeView(bool), which builds a
 * search query and hands it to ItemsTabController. Construct, then call Init before any event can
 * arrive, and undo both with Dispose; authentication, licensing and data-store events reset the
 * tree or refresh the items view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Search;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.DragDrop;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.UI.Resources;
using Teldera.Utility;
using Wintellect.PowerCollections;
using Page = Teldera.UI.Controllers.PageModule.Page;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Registers one page with the PageController and owns the tree, context menus, drag source and
    /// refresh timer for that page.
    /// </summary>
    public class BoxnetFolderViewController : BaseController
    {
        public const string NAME = "BoxFolderViewController";
        public const string PAGE_KEY = "BoxFolderViewController";
        /// <summary>
        /// Index of the top-level node standing for the whole drive; selecting it means "no folder
        /// filter".
        /// </summary>
        public const int ROOT_NODE_INDEX = 0;
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(BoxnetFolderViewController));

        /// <summary>
        /// Base query matching every item whose source is Boxnet; it is the unfiltered result and
        /// the first clause of every folder filter.
        /// </summary>
        private static readonly ISearchQuery s_allFilesSearchQuery =
            new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Constant.Boxnet.SOURCE);

        /// <summary>
        /// Size shared by the Excel, PowerPoint and Word icons; the folder icon uses 24x24 instead.
        /// </summary>
        private static readonly Size s_smallIconSize = new Size(32, 32);

        private static readonly Image s_smallExcelIcon =
            new Icon(DataSourceResources.excel, s_smallIconSize).ToBitmap();

        private static readonly Image s_smallPowerPointIcon =
            new Icon(DataSourceResources.powerpoint, s_smallIconSize).ToBitmap();

        private static readonly Image s_smallSearchIcon =
            new Icon(DataSourceResources.folder, new Size(24, 24)).ToBitmap();

        private static readonly Image s_smallWordIcon =
            new Icon(DataSourceResources.word, s_smallIconSize).ToBitmap();

        /// <summary>
        /// Inner text box of the jump-to-folder control, reached by casting the ghost text box to
        /// IconTextBox in the constructor.
        /// </summary>
        private readonly AutoCompleteTextBox _autoCompleteTextBox;
        private readonly BoxnetPageView _boxPageView = new BoxnetPageView {Dock = DockStyle.Fill};
        private readonly DataStoreManager _dataStoreManager;
        /// <summary>
        /// Delayed-refresh timer: a selection starts it, and after 2000 ms its Tick asks the
        /// crawler to refresh the folder stored in its Tag.
        /// </summary>
        private readonly Timer _doubleClickTimer = new Timer {Interval = 2000};
        private readonly DragDropController _dragDropController;
        /// <summary>
        /// Ids of folders the user has expanded; FindTreeNode re-expands them after each rebuild,
        /// and the set is cleared when authentication changes.
        /// </summary>
        private readonly Set<long> _expandedNodes = new Set<long>();
        private readonly AuthenticationController _authenticationController;
        /// <summary>
        /// The page this controller adds on Init and removes on Dispose; its Key is also compared
        /// with ActivePageKey to tell whether this page is showing.
        /// </summary>
        private readonly Page _page = new Page
                                          {
                                              Caption = BoxnetPlugin.ModuleCode,
                                              Description = DataSourceStringTable.WEB_DRIVE_PAGE_DESCRIPTION,
                                              Image =
                                                  new Icon(DataSourceResources.folder, new Size(48, 48)).ToBitmap(),
                                              Key = DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER
                                          };

        /// <summary>
        /// True while UpdateTreeView(BoxnetFolder) runs, so selection events raised by the rebuild
        /// can be told apart from user selections.
        /// </summary>
        private bool _selectingTreeNodeProgramatically;
        private CutCopyPasteController _ccpController;
        private Crawler _crawler;

        private BoxnetFileContextMenuController _fileContextMenuController;
        private BoxnetFolderContextMenuController _folderContextMenuController;
        private BoxnetHomePageContextMenuController _homePageContextMenuController;
        private PageController _pageController;
        /// <summary>
        /// Scroll offset saved with _treeViewLastSelectedNode and put back after a rebuild.
        /// </summary>
        private Point _scrollPosition = new Point();
        private EnhancedTreeView _tree;
        private BoxFolderView _treeView;
        /// <summary>
        /// Node that was selected before the last rebuild; its Tag folder and Index are used to
        /// find the matching or nearest node in the new tree.
        /// </summary>
        private TreeNode _treeViewLastSelectedNode;
        private ItemsTabController _itemsTabController;
        private RefreshController _refreshController;
        private LicensingController _licensingController;

        /// <summary>
        /// Only stores collaborators and wires the page view; sibling controllers and event
        /// subscriptions are set up in Init, which must follow.
        /// </summary>
        public BoxnetFolderViewController(DataStoreManager dataStoreManager,
                                          Crawler crawler,
                                          AuthenticationController authenticationController,
                                          UploadController uploader,
                                          CutCopyPasteController ccpController)
            : base(DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER)
        {
            // Null dataStoreManager, crawler or authenticationController fails here, before any
            // field is set.
            ArgumentValidator.ValidateNotNull(dataStoreManager, Messages.ARGUMENT_DATASTORE_MANAGER);
            ArgumentValidator.ValidateNotNull(crawler, Messages.CRAWLER);
            ArgumentValidator.ValidateNotNull(authenticationController, Messages.ARGUMENT_AUTHENTICATION_CONTROLLER);
            _dataStoreManager = dataStoreManager;
            _crawler = crawler;
            _authenticationController = authenticationController;
            _ccpController = ccpController;
            _page.ContentControl = _boxPageView;
            // Throws InvalidCastException if the jump-to-folder control's ghost text box is not an
            // IconTextBox.
            _autoCompleteTextBox = ((IconTextBox) _boxPageView.JumpToFolderTextBox.GhostIconTextBox).TextBox;
            // Created here but initialised in Init, because it needs the model, view and
            // controller map that only Init receives.
            _dragDropController = new DragDropController(uploader, _boxPageView.FolderTreeView, authenticationController,
                                                         crawler);
        }

        /// <summary>
        /// Looks up four sibling controllers by name, so the dictionary must already hold
        /// PageController, ItemsTabController, RefreshController and LicensingController entries or
        /// the indexer throws KeyNotFoundException. Everything Dispose detaches is attached here.
        /// </summary>
        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            _pageController = (PageController) controllers[PageController.NAME];
            _itemsTabController = (ItemsTabController) controllers[ItemsTabController.NAME];
            _refreshController = (RefreshController) controllers[RefreshController.NAME];
            _licensingController = (LicensingController) controllers[LicensingController.NAME];
            _dragDropController.Init(model, view, controllers);
            _authenticationController.AuthTokenExpired += RefreshAuthentication;
            _pageController.AddPage(_page);
            _pageController.ActivePageChanged += OnPageActivePageChanged;
            _pageController.HomePage.PageClicked += OnHomePageClicked;
            _itemsTabController.RequestViewItemProperties += OnRequestViewItemProperties;
            _itemsTabController.RequestDragInTips += OnRequestDragInTips;
            _refreshController.Refresh += RefreshViewItems;
            _ccpController.Updated += OnUpdated;

            // _tree is only assigned here, so any handler that touches it depends on Init having
            // run.
            _tree = _boxPageView.FolderTreeView;
            _treeView = new BoxFolderView(_ccpController) {FolderView = _tree, FolderPickerTextBox = _autoCompleteTextBox};
            // Both AfterSelect handlers run in subscription order: OnAfterTreeSelected updates the
            // items view first, then OnTreeNodeSelected arms the refresh timer.
            _tree.AfterSelect += OnAfterTreeSelected;
            _tree.AfterSelect += OnTreeNodeSelected;
            _tree.NodeMouseClick += OnTreeNodeSelectedByClick;
            _tree.MouseEnter += OnTreeGetFocus;
            _tree.DragStart += OnFolderTreeNodeDrag;
            _tree.AfterExpand += OnExpandCollapseNode;
            _tree.AfterCollapse += OnExpandCollapseNode;
            _folderContextMenuController = new BoxnetFolderContextMenuController(
                view, model, _tree,
                _authenticationController, _crawler, _ccpController);
            _fileContextMenuController = new BoxnetFileContextMenuController(_dataStoreManager, 
                    _authenticationController, _tree, _crawler, _ccpController);
            _fileContextMenuController.Init(model, view, controllers);

            _homePageContextMenuController = new BoxnetHomePageContextMenuController(view, model, _authenticationController, _pageController,
                                                                                     _licensingController);
            _autoCompleteTextBox.DropDownWidth = 300;
            _autoCompleteTextBox.AutoCompletePopup.VisibleChanged += OnAutoCompletedPopupVisibleChanged;
            _crawler.CrawlCompleted += CrawlCompleted;
            _crawler.CrawlStarted += CrawlStarted;
            _crawler.FolderStructureManager.FolderUpdated += UpdateViewItems;
            _authenticationController.AuthTokenChanged += RefreshAuthentication;
            _dataStoreManager.Item.ItemsDeleted += RefreshFileItemsViewOnItemsDeleted;
            _dataStoreManager.Item.ItemsCreated += RefreshFileItemsViewOnItemCreated;
            _dataStoreManager.Item.ItemsUpdated += RefreshFileItemsViewOnItemUpdated;
            // Tick fires once per armed selection: it stops itself, refreshes the folder in Tag
            // and clears Tag, so a later Tick with no Tag just stops the timer.
            _doubleClickTimer.Tick += delegate(object sender, EventArgs e)
                                          {
                                              if(_doubleClickTimer.Tag == null)
                                              {
                                                  _doubleClickTimer.Stop();
                                                  return;
                                              }
                                              _doubleClickTimer.Stop();
                                              _crawler.RefreshFolder(((BoxnetFolder)_doubleClickTimer.Tag).Id);
                                              _doubleClickTimer.Tag = null;
                                              
                                          };
            
            _licensingController.LicenseExpiredAndNotActivated += _pageController_LicenseExpiredAndNotActivated;

        }

        /// <summary>
        /// Re-enters itself on the sidebar's UI thread with a blocking Invoke, then runs at most
        /// once because base.Disposed is checked before any teardown.
        /// </summary>
        public override void Dispose()
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.Invoke(new System.Threading.ThreadStart(Dispose));
                return;
            }

            if (!base.Disposed)
            {
                // Base disposal runs first, so Disposed is already true if a crawler callback
                // reaches UpdateTreeViewImpl during the rest of the teardown, and that method
                // returns early.
                base.Dispose();
                _dragDropController.Dispose();
                _dataStoreManager.Item.ItemsDeleted -= RefreshFileItemsViewOnItemsDeleted;
                _dataStoreManager.Item.ItemsCreated -= RefreshFileItemsViewOnItemCreated;
                _dataStoreManager.Item.ItemsUpdated -= RefreshFileItemsViewOnItemUpdated;
                _authenticationController.AuthTokenExpired -= RefreshAuthentication;
                _pageController.RemovePage(_page.Key);
                _pageController.ActivePageChanged -= OnPageActivePageChanged;
                _pageController.HomePage.PageClicked -= OnHomePageClicked;
                _itemsTabController.RequestViewItemProperties -= OnRequestViewItemProperties;
                _itemsTabController.RequestDragInTips -= OnRequestDragInTips;
                // Ends any refresh indicator still shown under this controller's key before the
                // Refresh handler is detached.
                _refreshController.NotifyRefreshStopped(DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER);
                _refreshController.Refresh -= RefreshViewItems;
                _treeView.Dispose();
                _doubleClickTimer.Stop();
                // Crawler unsubscription is wrapped on its own so an exception from it or its
                // FolderStructureManager does not stop the rest of the teardown.
                try
                {
                    _crawler.CrawlCompleted -= CrawlCompleted;
                    _crawler.CrawlStarted -= CrawlStarted;
                    _crawler.FolderStructureManager.FolderUpdated -= UpdateViewItems;
                }
                catch (Exception)
                {
                }
                _authenticationController.AuthTokenChanged -= RefreshAuthentication;

                // Tree and menu teardown is grouped in one block; an exception inside it is logged
                // and skips the remaining lines of the block, but the licensing handler is still
                // detached after it.
                try
                {
                    _expandedNodes.Clear();
                    _folderContextMenuController.Dispose();
                    _fileContextMenuController.Dispose();
                    _homePageContextMenuController.Dispose();
                    _autoCompleteTextBox.AutoCompletePopup.VisibleChanged -= OnAutoCompletedPopupVisibleChanged;
                    _ccpController.Updated -= OnUpdated;
                    // The tree is hidden before its handlers are removed and it is disposed.
                    _tree.Visible = false;
                    _tree.AfterSelect -= OnAfterTreeSelected;
                    _tree.AfterSelect -= OnTreeNodeSelected;
                    _tree.NodeMouseClick -= OnTreeNodeSelectedByClick;
                    _tree.MouseEnter -= OnTreeGetFocus;
                    _tree.DragStart -= OnFolderTreeNodeDrag;
                    _tree.AfterExpand -= OnExpandCollapseNode;
                    _tree.AfterCollapse -= OnExpandCollapseNode;
                    _tree.Dispose();
                    _boxPageView.ErrorLabel.Visible = false;
                    _boxPageView.LoadingIndicator.Visible = false;
                }
                catch (Exception e)
                {
                    s_logger.Info("Exception during disposing object", e);
                }
                _licensingController.LicenseExpiredAndNotActivated -= _pageController_LicenseExpiredAndNotActivated;
            }
        }

        /// <summary>
        /// Cut/copy/paste changes redraw the tree from the last crawled folder, so the overlay
        /// state of folder nodes can follow the clipboard.
        /// </summary>
        private void OnUpdated(object sender, EventArgs e)
        {
            UpdateTree(_crawler.LastCrawledFolder);
        }

        /// <summary>
        /// Only file items are changed: Boxnet items may be dragged as links and get a cut or copy
        /// overlay on their shell icon if they are in the clipboard set. Other Boxnet files get a
        /// null icon, and items from other sources are left as they are.
        /// </summary>
        private void OnRequestViewItemProperties(object sender, RequestViewItemPropertiesEventArgs e)
        {
            if (e.ItemType != ItemType.File)
            {
                return;
            }
            IList<Item> files = _ccpController.Files;
            foreach (FileViewItem viewItem in e.ViewItems)
            {
                if (viewItem.DataStoreItem.Source == Constant.Boxnet.SOURCE)
                {
                    viewItem.LinkDragAllowed = true;
                    // Membership uses the clipboard list's Contains, so the match depends on how
                    // Item defines equality.
                    if (files.Contains(viewItem.DataStoreItem))
                    {
                        if (_ccpController.OperationType == CutCopyType.Cut)
                        {
                            viewItem.Icon =
                                CutCopyPasteController.GenerateCutImageOverlay(
                                    ImageUtility.GetShellIconImage(
                                        FileUtility.GetExtension(viewItem.DataStoreItem.Description)));
                        }
                        else if (_ccpController.OperationType == CutCopyType.Copy)
                        {
                            viewItem.Icon =
                                CutCopyPasteController.GenerateCopyImageOverlay(
                                    ImageUtility.GetShellIconImage(
                                        FileUtility.GetExtension(viewItem.DataStoreItem.Description)));
                        }
                    }
                    else
                    {
                        // Clears any overlay set earlier once the item leaves the clipboard set.
                        viewItem.Icon = null;
                    }
                }
            }
        }

        /// <summary>
        /// While this page is the active one, drag-in tips describe the drop target as a folder.
        /// </summary>
        private void OnRequestDragInTips(object sender, RequestDragInTipsEventArgs e)
        {
            if (_pageController.ActivePageKey == _page.Key)
            {
                e.IsFolder = true;
            }
        }

        /// <summary>
        /// A refresh request from the shared refresh button forces a full crawl; the tree is
        /// redrawn later when the crawler raises its events.
        /// </summary>
        private void RefreshViewItems(object sender, EventArgs e)
        {
            _crawler.ForceCrawl();
        }

        /// <summary>
        /// Entering the page shows the items of the current selection, or of the whole drive if the
        /// root or nothing is selected, with the cache flag set to true.
        /// </summary>
        private void OnPageActivePageChanged(object sender, ActivePageChangedEventArgs e)
        {
            if (_pageController.ActivePageKey == DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER)
            {
                UpdateTreeView(true);
            }
        }

        /// <summary>
        /// With an invalid module license the page is opened without any authentication step.
        /// Without a token the sign-in dialog is shown, and the page opens only if that dialog left
        /// a token behind.
        /// </summary>
        private void OnHomePageClicked(object sender, PageClickedEventArgs e)
        {
            if (e.PageKey == DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER)
            {
                if(!_licensingController.IsModuleLicenseValid(BoxnetPlugin.ModuleCode))
                {
                    _pageController.ActivePageKey = e.PageKey;
                    return;
                }
                if (_authenticationController.AuthToken == null)
                {
                    _authenticationController.ShowAuthenticationDialog(View.Sidebar);
                    if (_authenticationController.AuthToken != null)
                        _pageController.ActivePageKey = DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER;
                }
                else
                {
                    _pageController.ActivePageKey = e.PageKey;
                }
            }
        }

        /// <summary>
        /// A folder update from the crawler's FolderStructureManager redraws the tree the same way
        /// a cut/copy/paste update does.
        /// </summary>
        private void UpdateViewItems(object sender, EventArgs e)
        {
            UpdateTree(_crawler.LastCrawledFolder);
        }

        /// <summary>
        /// May be raised off the UI thread, so it reposts itself with BeginInvoke. The loading
        /// indicator is shown only while the tree is empty; an existing tree stays visible during a
        /// recrawl.
        /// </summary>
        private void CrawlStarted(object sender, EventArgs e)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler(CrawlStarted), sender, e);
                return;
            }
            _refreshController.NotifyRefreshStarted(Constant.Boxnet.SOURCE, Messages.LOADING);
            if (_tree.Nodes.Count <= 0)
            {
                ShowLoadingIndicator();
            }
        }

        /// <summary>
        /// The error page is shown only if the crawl failed and no tree was built before, so a
        /// failed recrawl keeps the old tree on screen.
        /// </summary>
        private void CrawlCompleted(object sender, EventArgs e)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler(CrawlCompleted), sender, e);
                return;
            }
            _refreshController.NotifyRefreshStopped(Constant.Boxnet.SOURCE);
            if (_crawler.LastCrawlError && _tree.Nodes.Count == 0)
            {
                ShowErrorPage();
            }
        }

        /// <summary>
        /// A null folder is ignored here, so crawler events never clear the tree; only
        /// authentication changes pass null to UpdateTreeView.
        /// </summary>
        private void UpdateTree(BoxnetFolder crawledFolder)
        {
            if (null != crawledFolder)
            {
                if (View.Sidebar.InvokeRequired)
                {
                    View.Sidebar.BeginInvoke(new Action<BoxnetFolder>(UpdateTreeView), crawledFolder);
                }
                else
                {
                    UpdateTreeView(crawledFolder);
                }
            }
            s_logger.Debug("Updated Files");
        }

        /// <summary>
        /// Forgets expansion, selection and scroll state so none of it is carried over to the new
        /// token's tree. Then it passes null to the folder overload, which empties the tree and
        /// shows the error page until a crawled folder arrives through UpdateTree.
        /// </summary>
        private void RefreshAuthentication(object sender, AuthTokenChangedEventArgs e)
        {
            _expandedNodes.Clear();
            _treeViewLastSelectedNode = null;
            _scrollPosition = new Point();
            s_logger.Debug("Authentication updated");
            if (View.Sidebar.InvokeRequired)
            {
                // The null is wrapped in an object array so BeginInvoke passes one null argument
                // to the delegate instead of treating null as the whole argument list.
                View.Sidebar.BeginInvoke(new Action<BoxnetFolder>(UpdateTreeView), new object[] {null});
            }
            else
            {
                UpdateTreeView(null);
            }
        }

        /// <summary>
        /// Leaves this page for the home page if it is showing, then asks whether to sign in again
        /// and opens the dialog only on OK.
        /// </summary>
        private void RefreshAuthentication(object sender, EventArgs e)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler(RefreshAuthentication), sender, e);
                return;
            }

            if (_pageController.ActivePageKey == _page.Key)
            {
                _pageController.ActivePageKey = _pageController.HomePage.Key;
            }
            if (DialogResult.OK ==
                MessageBox.Show(View.Sidebar, DataSourceStringTable.RESET_AUTH_TOKEN,
                                DataSourceStringTable.TITLE_DIALOG,
                                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation))
            {
                _authenticationController.ShowAuthenticationDialog(View.Sidebar);
            }
        }

        /// <summary>
        /// Sets the programmatic-selection flag for the whole rebuild and clears it in finally, so
        /// it is reset even if the rebuild throws.
        /// </summary>
        private void UpdateTreeView(BoxnetFolder crawledFolder)
        {
            _selectingTreeNodeProgramatically = true;
            try
            {
                UpdateTreeViewImpl(crawledFolder);
            }
            catch (Exception ex)
            {
                s_logger.Error("Error Updating FTree", ex);
            }
            finally
            {
                _selectingTreeNodeProgramatically = false;
            }
        }

        /// <summary>
        /// Rebuilds the tree from crawledFolder and picks a node to select. It tries the same
        /// folder first, then a neighbour under the old parent, and falls back to the root. With a
        /// null folder it empties and hides the tree and shows the error page.
        /// </summary>
        private void UpdateTreeViewImpl(BoxnetFolder crawledFolder)
        {
            try
            {
                s_logger.Debug("begin");
                // Controller may already be disposed when a BeginInvoke queued by a crawler event
                // finally runs.
                if (Disposed)
                {
                    return;
                }
                if (crawledFolder == null)
                {
                    _tree.Nodes.Clear();
                    _tree.Visible = false;
                    ShowErrorPage();
                    return;
                }

                _treeView.UpdateFolderTreeView(crawledFolder);
                if (null != _treeViewLastSelectedNode)
                {
                    // FindTreeNode also re-expands remembered folders as it walks the new tree,
                    // which must happen before EnsureVisible and the scroll restore below.
                    TreeNode newNode = FindTreeNode(_treeViewLastSelectedNode.Tag as BoxnetFolder, _tree.Nodes[0]);
                    // The old folder is gone, so a sibling at about its old position under the
                    // same parent is used instead.
                    if (null == newNode && (_treeViewLastSelectedNode.Tag as BoxnetFolder).Parent != null)
                    {
                        newNode =
                            FindTreeNode((_treeViewLastSelectedNode.Tag as BoxnetFolder).Parent, _tree.Nodes[0]);
                        if (null != newNode)
                        {
                            // Prefers the node just above the old one. Example: the old node was
                            // at Index 3 and the parent now has 5 children, so child 2 is chosen.
                            // With Index 0, 0-1 is -1 and fails, so child 0 is taken if the parent
                            // still has any children.
                            if (newNode.Nodes.Count > _treeViewLastSelectedNode.Index - 1 && _treeViewLastSelectedNode.Index - 1 >= 0)
                            {
                                newNode = newNode.Nodes[_treeViewLastSelectedNode.Index - 1];
                            }
                            else if (newNode.Nodes.Count > _treeViewLastSelectedNode.Index)
                            {
                                newNode = newNode.Nodes[_treeViewLastSelectedNode.Index];
                            }
                            
                        }
                    }
                    
                    // No match and no usable sibling: the remembered node is cleared and the root
                    // is selected, which raises AfterSelect like any other selection.
                    if(null == newNode)
                    {
                        _treeViewLastSelectedNode = newNode;
                        _tree.SelectedNode = _tree.Nodes[0];
                        return;
                    }

                    // Scrolling is restored inside BeginUpdate/EndUpdate so EnsureVisible and
                    // SetScrollPos take effect without redrawing in between.
                    _tree.BeginUpdate();
                    newNode.EnsureVisible();
                    s_logger.DebugFormat("Setting TreeView SelectedNode text = {0}", newNode.Text);
                    _tree.SetScrollPos(_scrollPosition);
                    s_logger.DebugFormat("Setting Scrolling position: {0}", _scrollPosition);
                    _tree.EndUpdate();
                    // Selection is set after the scroll restore; the AfterSelect it raises sees
                    // the programmatic flag still set.
                    _tree.SelectedNode = newNode;
                }
                else
                {
                    _tree.SelectedNode = _tree.Nodes[0];
                }
                // Reached only on the paths that select a node, so the loading and error overlays
                // are hidden only once a tree is in place.
                _tree.Visible = true;
                _boxPageView.LoadingIndicator.Visible = false;
                _boxPageView.ErrorLabel.Visible = false;
            }
            catch (Exception ex)
            {
                s_logger.Error("Error Updating FTree", ex);
            }

            finally
            {
                s_logger.Debug("end");
            }
        }

        /// <summary>
        /// Acts only on a visible tree and a node other than the remembered one. It refreshes the
        /// items view, passing false as the cache flag when the selection came from a rebuild and
        /// true when it came from the user, then remembers the new node and scroll offset.
        /// </summary>
        private void OnAfterTreeSelected(object sender, TreeViewEventArgs e)
        {
            if (_tree.Visible && e.Node != _treeViewLastSelectedNode)
            {
                UpdateTreeView(!_selectingTreeNodeProgramatically);
                _treeViewLastSelectedNode = _tree.SelectedNode;
                _scrollPosition = _tree.GetCurrentScrollPos();
                s_logger.DebugFormat("Remembering Scrolling position: {0}", _scrollPosition);
            }
            s_logger.DebugFormat("Tree node selected by user: {0}", _tree.SelectedNode.Text);
        }

        /// <summary>
        /// Restarts the 2 s countdown only when a different folder is selected. Reselecting the
        /// same folder keeps the running countdown, so a burst of selections on one folder still
        /// gives a single refresh.
        /// </summary>
        private void OnTreeNodeSelected(object sender, TreeViewEventArgs e)
        {
            if(_doubleClickTimer.Tag == null || ((BoxnetFolder)_doubleClickTimer.Tag).Id != ((BoxnetFolder)e.Node.Tag).Id)
            {
                _doubleClickTimer.Stop();
                _doubleClickTimer.Start();
            }
            // Tag is overwritten on every selection, so the Tick refreshes whichever folder was
            // selected last.
            _doubleClickTimer.Tag = e.Node.Tag;
        }

        /// <summary>
        /// Moves keyboard focus to the tree when the mouse enters it, so wheel and key input go to
        /// it without a click.
        /// </summary>
        private void OnTreeGetFocus(object sender, EventArgs e)
        {
            if (_tree.Visible)
            {
                _tree.Focus();
            }
        }

        /// <summary>
        /// Starts a drag of the folder under the mouse, or of the selected folder if none is under
        /// it. It first gets a shared link, creating one through the Boxnet API if the folder has
        /// none. Any failure, including a rethrown API error, ends in the catch below and no drag
        /// starts.
        /// </summary>
        private void OnFolderTreeNodeDrag(object sender, MouseEventArgs e)
        {
            try
            {
                TreeNode node = _tree.GetNodeAt(new Point(e.X, e.Y)) ?? _tree.SelectedNode;
                // Reference check against the first top-level node, which stands for the whole
                // drive.
                if(node==_tree.Nodes[0])
                {
                    return;
                    //not allowed to drag if root node is selected
                }
                var folder = node.Tag as BoxnetFolder;

                string sharedLink = null;
                // A link is parsed from the folder's stored shared link only when the folder is
                // marked shared; an empty parse result also leads to creating a new share.
                if (folder.Shared)
                {
                    sharedLink = Helper.ParseSharedToken(folder.SharedLink);
                }

                if (string.IsNullOrEmpty(sharedLink))
                {
                    try
                    {
                        sharedLink = BoxnetApi.Share(_authenticationController.AuthToken.Token, Target.Folder, folder.Id);
                    }
                    catch (BoxnetApiException)
                    {
                        // The user sees the share error before the exception is rethrown to the
                        // outer catch, which logs it.
                        Helper.ShowShareErrorMessage(View.Sidebar, Model);
                        throw;
                    }
                }

            	// Text payload is a newline, the node's full tree path, a newline, the public
            	// shared link and a final newline, for drops into text targets.
            	string folderContents = Environment.NewLine +
                    node.FullPath + Environment.NewLine +
					BoxnetApi.GetSharedLink(sharedLink) + Environment.NewLine;
            	
                // Icon priority: a folder with its own collaborators, then one with a
                // collaborating ancestor, then the plain folder icon.
                Image icon = BoxnetFolderContextMenuController.folderIcon;
                if (folder.HasCollaborators)
                {
                    icon = BoxnetFolderContextMenuController.sharedFolderIcon;
                }
                else if (isSharedThroughParent(folder))
                {
                    icon = BoxnetFolderContextMenuController.folderSharedThroughParentIcon;
                }
                var dataObject = new EnhancedDataObject();
                dataObject.SetData(DataFormats.UnicodeText, folderContents);
                // The folder object is also stored under its type's full name, so drop targets
                // inside the program can get the folder itself and not just the text.
                dataObject.SetData(typeof(BoxnetFolder).FullName, folder);
                DragSourceHelper.DoDragDrop(_itemsTabController.FileItemsView, icon, new Point(e.X, e.Y), DragDropEffects.All, new DataObject(dataObject));
            }
            catch (Exception ex)
            {
                s_logger.Error("Current folder not available yet", ex);
            }
        }

        /// <summary>
        /// Walks up the Parent chain and returns true at the first ancestor with collaborators; the
        /// folder's own flag is not checked, and a top-level folder returns false.
        /// </summary>
        private bool isSharedThroughParent(BoxnetFolder folder)
        {
            if (folder.Parent != null)
            {
                if (folder.Parent.HasCollaborators)
                {
                    return true;
                }
                return isSharedThroughParent(folder.Parent);
            }
            return false;
        }

        /// <summary>
        /// Keeps _expandedNodes in step with the user's expand and collapse actions so FindTreeNode
        /// can reapply them after a rebuild; adding an Id already in the set leaves one copy.
        /// </summary>
        private void OnExpandCollapseNode(object sender, TreeViewEventArgs e)
        {
            if (e.Node.IsExpanded)
            {
                _expandedNodes.Add(((BoxnetFolder) e.Node.Tag).Id);
            }
            else
            {
                _expandedNodes.Remove(((BoxnetFolder) e.Node.Tag).Id);
            }
        }

        /// <summary>
        /// Non-left clicks, such as the right click that opens a context menu, do not select a
        /// TreeView node by themselves, so the clicked node is selected here; left clicks already
        /// select it.
        /// </summary>
        private void OnTreeNodeSelectedByClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            s_logger.DebugFormat("Treeview Selected {0}. Old Selected {1}", e.Node.Text,
                                 _tree.SelectedNode == null ? "None" : _tree.SelectedNode.Text);
            if (e.Button != MouseButtons.Left)
            {
                _tree.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Depth-first search of the whole subtree, with no early exit: every remembered folder in
        /// it is expanded, and if several nodes carry the Id, the last one in pre-order wins. Each
        /// visited node's Tag must be a BoxnetFolder or the Id access throws.
        /// </summary>
        private TreeNode FindTreeNode(BoxnetFolder node, TreeNode start)
        {
            TreeNode searchResultNode = null;
            if ((start.Tag as BoxnetFolder).Id == node.Id)
            {
                searchResultNode = start;
            }
            if (_expandedNodes.Contains((start.Tag as BoxnetFolder).Id))
            {
                start.Expand();
            }

            foreach (TreeNode n in start.Nodes)
            {
                var tmp = FindTreeNode(node, n);
                if (null != tmp)
                {
                    searchResultNode = tmp;
                }
            }
            return searchResultNode;
        }

        /// <summary>
        /// Turns off the sidebar's key preview while the auto-complete popup is open, so keys reach
        /// the popup and text box before the form handles them, and turns it back on when the popup
        /// closes.
        /// </summary>
        private void OnAutoCompletedPopupVisibleChanged(object sender, EventArgs e)
        {
            Form popup = _autoCompleteTextBox.AutoCompletePopup;
            View.Sidebar.KeyPreview = !popup.Visible;
        }

        /// <summary>
        /// All three data-store handlers repost themselves to the UI thread and refresh the items
        /// view only while this page is active; changes made while another page is showing are not
        /// applied here.
        /// </summary>
        private void RefreshFileItemsViewOnItemUpdated(object sender, ItemsUpdatedEventArgs arg)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler<ItemsUpdatedEventArgs>(RefreshFileItemsViewOnItemUpdated), sender, arg);
                return;
            }
            if (_pageController.ActivePageKey == _page.Key)
            {
                _itemsTabController.RefreshViewItems();
            }
        }

        private void RefreshFileItemsViewOnItemCreated(object sender, ItemsCreatedEventArgs arg)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler<ItemsCreatedEventArgs>(RefreshFileItemsViewOnItemCreated),
                                          sender, arg);
                return;
            }
            if (_pageController.ActivePageKey == _page.Key)
            {
                _itemsTabController.RefreshViewItems();
            }
        }

        private void RefreshFileItemsViewOnItemsDeleted(object sender, ItemsDeletedEventArgs arg)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler<ItemsDeletedEventArgs>(RefreshFileItemsViewOnItemsDeleted), sender, arg);
                return;
            }
            if (_pageController.ActivePageKey == _page.Key)
            {
                
                _itemsTabController.RefreshViewItems();
            }
        }

        /// <summary>
        /// Shows the items for the current selection. The selected node and scroll offset are saved
        /// first, so a later rebuild can restore them. A non-root folder narrows the base query
        /// with an exact Permalink match on the folder path plus separator and a WebLink prefix
        /// match. The root or no selection uses the base query alone.
        /// </summary>
        private void UpdateTreeView(bool itemsFromCrawlerCache)
        {
            BoxnetFolder folder = null;
            // The root node, a missing node or a node without a Tag all leave folder null and
            // select the unfiltered query.
            if (_tree.SelectedNode != null && _tree.SelectedNode.Tag != null &&
                _tree.SelectedNode != _tree.Nodes[ROOT_NODE_INDEX])
            {
                folder = _tree.SelectedNode.Tag as BoxnetFolder;
                
            }
            _treeViewLastSelectedNode = _tree.SelectedNode;
            _scrollPosition = _tree.GetCurrentScrollPos();
            Image icon;
            string tabName = GetTreeViewIconNameAndFolderText(out icon);
            ISearchQuery searchQuery;
            if (folder != null)
            {
                searchQuery =
                    new CompositeSearchQuery(CompositionType.And, new ISearchQuery[]
                        {
                            s_allFilesSearchQuery,
                            new SimpleSearchQuery(ItemProperty.Permalink, ComparisonType.Equal,
                                                  folder.GetFullPath() + Constant.Boxnet.FILE_PATH_SEPARATOR),
                            new SimpleSearchQuery(ItemProperty.WebLink, ComparisonType.Like,
                                                  string.Concat(
                                                      SimpleSearchQuery.EscapeLikeValue(
                                                          Helper.GetInfo(folder.Id, string.Empty)), '%'))
                        });
            }
            else
            {
                searchQuery = s_allFilesSearchQuery;
            }
            // The base query and page description go along with the filtered query;
            // itemsFromCrawlerCache is passed through unchanged.
            _itemsTabController.ShowItems(searchQuery, tabName, icon,
                                          s_allFilesSearchQuery, DataSourceStringTable.WEB_DRIVE_PAGE_DESCRIPTION, itemsFromCrawlerCache);
        }

        /// <summary>
        /// Returns the items-tab caption and, through folderIcon, its icon, both taken from the
        /// selected node. With nothing selected the folder icon key is used, and an image key not
        /// listed below gives a null icon.
        /// </summary>
        private string GetTreeViewIconNameAndFolderText(out Image folderIcon)
        {
            TreeNode selectedNode = _tree.SelectedNode;
            string imageName = selectedNode == null ? FileTypeImageList.IconKeys.Folder : selectedNode.ImageKey;
            s_logger.DebugFormat("Getting TreeView Icon: {0}", imageName);
            string folderName = DataSourceStringTable.WEB_DRIVE_PAGE_DESCRIPTION;
            switch (imageName)
            {
                case FileTypeImageList.IconKeys.Excel:
                case FileTypeImageList.IconKeys.ExcelX:
                    folderIcon = s_smallExcelIcon;
                    break;
                case FileTypeImageList.IconKeys.Powerpoint:
                case FileTypeImageList.IconKeys.PowerpointX:
                    folderIcon = s_smallPowerPointIcon;
                    break;
                case FileTypeImageList.IconKeys.Folder:
                    folderIcon = s_smallSearchIcon;
                    break;
                case FileTypeImageList.IconKeys.Word:
                case FileTypeImageList.IconKeys.WordX:
                    folderIcon = s_smallWordIcon;
                    break;
                default:
                    folderIcon = null;
                    break;
            }
            // Only the first top-level node keeps the page description. Example: the root (no
            // parent, Index 0) gives the description, while a child at Index 0 has a parent and
            // shows its own Text.
            if (null != selectedNode && (null != selectedNode.Parent || selectedNode.Index != ROOT_NODE_INDEX))
            {
                folderName = selectedNode.Text;
            }
            return folderName;
        }

        /// <summary>
        /// Error label and loading indicator are shown one at a time, and the one shown takes
        /// focus.
        /// </summary>
        private void ShowErrorPage()
        {
            _boxPageView.LoadingIndicator.Visible = false;
            _boxPageView.ErrorLabel.Visible = true;
            _boxPageView.ErrorLabel.Focus();
        }

        private void ShowLoadingIndicator()
        {
            _boxPageView.ErrorLabel.Visible = false;
            _boxPageView.LoadingIndicator.Visible = true;
            _boxPageView.LoadingIndicator.Focus();
        }
        /// <summary>
        /// When this module's license has expired and not been activated, the auth token is
        /// cleared, so the next home-page click goes through the license branch or the sign-in
        /// dialog.
        /// </summary>
        private void _pageController_LicenseExpiredAndNotActivated(object sender, LicenseExpiredEventArgs e)
        {
            if (e.ModuleName == BoxnetPlugin.ModuleCode)
            {
                _authenticationController.AuthToken = null;
            }
        }

    }
}
