/*
 * Builds and runs the sidebar context menu for Box.net items in the file items view, binding each
 * menu entry to an action on the selected items whose source is the Box.net alias. The constructor
 * creates the entries in a fixed order. Init must run next: it fetches the sibling controllers,
 * attaches the entries to the sidebar menu and hooks the popup and double-click events, which
 * Dispose later unhooks. Each time the menu opens, ContextMenuPopup decides which entries are
 * visible and enabled and takes a snapshot of the selection for cut and copy. Cut, copy and paste
 * go through the shared CutCopyPasteController, while open, rename, delete, share and download
 * call BoxnetApi with the current authentication token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.UI.Controls;
using Teldera.UI.Controllers;
using Teldera.Utility;
using Teldera.UI.Controls.Custom;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Resources;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Teldera.UI.Controllers.PageModule;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Every menu handler and DoubleClick reads ItemsTabController or pageController, which are
    /// assigned only in Init, so Init has to run before any of these events can be raised.
    /// </summary>
    public class BoxnetFileContextMenuController : BaseController
    {
        private readonly DataStoreManager dataStoreManager;
        private readonly AuthenticationController _authenticationController;
        private readonly EnhancedTreeView _folderView;
        private readonly Crawler _crawler;
        private readonly CutCopyPasteController _ccpController;
        /// <summary>
        /// These three are not readonly because Init fills them from the controllers dictionary
        /// rather than the constructor; they are null until then.
        /// </summary>
        private ItemsTabController ItemsTabController;
        private PageController pageController;
        private SyncFileController _syncFileController;
        private readonly MenuItem _openItem;
        private readonly MenuItem _openInBrowser;
        private readonly MenuItem _openFolderItem;
        private readonly MenuItem _renameItem;
        private readonly MenuItem _delItem;
        private readonly MenuItem _shareLinkItem;
        private readonly MenuItem _shareDirectLinkItem;
        private readonly MenuItem _downloadItem;
        private readonly MenuItem _cutItem;
        private readonly MenuItem _copyItem;
        private readonly MenuItem _pasteItem;
        /// <summary>
        /// The entries are appended to the sidebar menu in this order. ContextMenuPopup hides and
        /// shows this same set, and Dispose removes and disposes it.
        /// </summary>
        private readonly MenuItem[] _menuItems;
        /// <summary>
        /// Each separator is its own instance so that ContextMenuPopup can show or hide it
        /// independently of the others.
        /// </summary>
        private readonly MenuItem sep;
        private readonly MenuItem sep2;
        private readonly MenuItem sep3;
        private readonly MenuItem sep4;
        private readonly MenuItem sep5;
        /// <summary>
        /// Holds a snapshot of the selection, taken in ContextMenuPopup when cut or copy is
        /// visible. The cut and copy handlers read this list instead of the live selection, so they
        /// act on what was selected when the menu opened. It starts empty, so cut and copy do
        /// nothing before the first popup.
        /// </summary>
        private IList<FileViewItem> _selectedFileViewItems = new List<FileViewItem>();
        /// <summary>
        /// Used as the caption of the yes/no prompt in OpenLocalDownloadedItem.
        /// </summary>
        private static readonly string Message = "boxnet_delete_select";
        /// <summary>
        /// Body of that same prompt; any answer other than Yes cancels opening the file.
        /// </summary>
        private static readonly string DirectLinkPermissionMessage = "You do not have the rights to update this Box folder." + Environment.NewLine +
                "The Box folder share URL for this folder has not been set.\n\nContinue?";
        private static readonly ILog log = LogManager.GetLogger(typeof(BoxnetFileContextMenuController));
        /// <summary>
        /// Created in Init and not in the constructor, because it needs base.View. OpenFolder uses
        /// it.
        /// </summary>
        private MacOsFileOperation macOsFileOperation;
        /// <summary>
        /// Only stores the dependencies and builds the menu entries with their handlers; nothing is
        /// attached to a view until Init runs.
        /// </summary>
        public BoxnetFileContextMenuController(DataStoreManager dataStoreManager, AuthenticationController authenticationController,
            EnhancedTreeView folderView, Crawler crawler, CutCopyPasteController ccpController)
            : base("BoxFileContextMenu")
        {
            this.dataStoreManager = dataStoreManager;
            this._authenticationController = authenticationController;
            _crawler = crawler;
            _folderView = folderView;
            _ccpController = ccpController;
            //popup menu item declares
            _openItem = new MenuItem("open", Open);
            // Marks open as the default entry of the menu.
            _openItem.DefaultItem = true;
            _openFolderItem = new MenuItem("open_file_folder", OpenFolder);
            _openInBrowser = new MenuItem("open_in_browser", OpenBrowserFolder);
            _shareLinkItem = new MenuItem("get_link", GetLink);
            _shareDirectLinkItem = new MenuItem("get_direct", GetDirectLink);
            // The download handler takes one selected Box.net item, asks for a destination with a
            // SaveFileDialog, then downloads from BoxnetApi.FilesDownloadUri, formatted with the
            // token and the item's numeric id, into the chosen path.
            _downloadItem = new MenuItem("boxnet_save", (object e, EventArgs a) =>
            {
                log.Debug("Download");
                Item boxnetFile = null;
                // The loop stops at the first Box.net item, so with a multiple selection only that
                // item is downloaded.
                foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
                {
                    if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                    {
                        boxnetFile = item.DataStoreItem;
                        break;
                    }
                }
                IList<Item> files = new List<Item>();
                files.Add(boxnetFile);
                if (files.Count != 1)
                {
                    return;
                }
                var boxnetFile2 = files[0];
                var fileSaveDialog = new SaveFileDialog();
                string fileExtension = StringUtility.SafeSubstring(FileUtility.GetExtension(boxnetFile2.Description), 0, -1);
                // With fileExtension "pdf" the filter reads "Box.net (*.pdf)|*.pdf", so the dialog
                // lists only files with that same extension.
                fileSaveDialog.Filter = string.Format("Box.net (*.{0})|*.{0}", fileExtension);
                fileSaveDialog.OverwritePrompt = true;
                // The suggested file name is the item's Description, the name the file shows in
                // the list.
                fileSaveDialog.FileName = boxnetFile2.Description;
                var fileChooseResult = fileSaveDialog.ShowDialog(View.Sidebar);
                // Cancelling or closing the dialog leaves without downloading anything.
                if (DialogResult.OK != fileChooseResult)
                {
                    return;
                }
                string onlyFileName = fileSaveDialog.FileName;
                var downloadInfo = new DownloadInfo
                {
                    FileName = onlyFileName,
                    Item = files[0],
                    Owner = View.Sidebar
                };
                var info = downloadInfo;

                IDownloadable downloadable;

                // long.Parse throws a FormatException if the item Id is not numeric; the Id is
                // used as the Box file id in the URL.
                downloadable = new WebClientDownloadable(string.Format(BoxnetApi.FilesDownloadUri, _authenticationController.AuthToken.Token, long.Parse(files[0].Id)), onlyFileName);

                // Show is used rather than ShowDialog, so the handler returns at once and the
                // progress form runs without blocking the sidebar.
                new DownloadFileProgressForm(downloadable, info).Show(View.Sidebar);
            });
            // Cut only records the Box.net items from the popup snapshot as the cut set. The move
            // itself happens later, in PasteInBoxnet.
            _cutItem = new MenuItem("cut", (object e, EventArgs a) =>
            {
                IList<Item> selectedFiles = new List<Item>();
                foreach (FileViewItem item in this._selectedFileViewItems)
                {
                    if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                    {
                        selectedFiles.Add(item.DataStoreItem);
                    }
                }
                _ccpController.SetCutFiles(selectedFiles);
                return;
            });
            _renameItem = new MenuItem("rename", Rename);
            _delItem = new MenuItem("delete", Delete);
            _copyItem = new MenuItem("copy", CopyFilesToStage);
            _pasteItem = new MenuItem("paste", PasteInBoxnet);
            
            // seperator for contextmenu
            sep = new MenuItem("-");
            sep2 = new MenuItem("-");
            sep3 = new MenuItem("-");
            sep4 = new MenuItem("-");
            sep5 = new MenuItem("-");
            
            // The separators split the menu into open, share/download, rename, open-folder,
            // clipboard and delete groups. ContextMenuPopup refers to sep, sep3 and sep4 by name,
            // so moving entries between groups also means changing that method.
            _menuItems = new MenuItem[] { 
                _openItem, _openInBrowser, 
                sep,
                _shareLinkItem, _shareDirectLinkItem, _downloadItem,
                sep2,
                _renameItem,
                sep3,
                _openFolderItem,
                sep4,
                _cutItem, _copyItem, _pasteItem,
                sep5,
                _delItem
            };
        }

        /// <summary>
        /// Looks up the sibling controllers by key, casting each to its expected type. It then
        /// attaches the entries and handlers and builds the folder operation helper.
        /// </summary>
        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            ItemsTabController = (ItemsTabController)controllers["ItemsTabController"];
            pageController = (PageController)controllers["PageController"];
            _syncFileController = (SyncFileController)controllers[SyncFileController.NAME];
            // DoubleClick is subscribed only here, so double-clicking a row does nothing until
            // Init has run.
            ItemsTabController.FileItemsView.RowDoubleClick += new EventHandler(DoubleClick);
            // AddRange appends these entries after any entries the sidebar menu already holds.
            view.Sidebar.ContextMenu.MenuItems.AddRange(_menuItems);
            view.Sidebar.ContextMenu.Popup += new EventHandler(ContextMenuPopup);

            macOsFileOperation = new MacOsFileOperation(_authenticationController, dataStoreManager, base.View);

        }

        /// <summary>
        /// The Disposed check keeps a second call from unhooking and disposing the entries again.
        /// Removing a new EventHandler works because delegates with the same target and method
        /// compare equal.
        /// </summary>
        public override void Dispose()
        {
            if (!Disposed)
            {
                ItemsTabController.FileItemsView.RowDoubleClick -= new EventHandler(DoubleClick);
                View.Sidebar.ContextMenu.Popup -= new EventHandler(ContextMenuPopup);
                // Each entry is taken out of the shared sidebar menu before it is disposed, so the
                // menu holds no disposed items.
                foreach (MenuItem item in _menuItems)
                {
                    View.Sidebar.ContextMenu.MenuItems.Remove(item);
                    item.Dispose();
                }
            }
            base.Dispose();
        }

        /// <summary>
        /// Called from the worker started by DoubleClick with the refreshed item. If needed it
        /// moves itself onto the UI thread, asks for confirmation in one case, and then hands the
        /// item to SyncFileController.OpenFile together with a factory that builds the download.
        /// </summary>
        private void OpenLocalDownloadedItem(object state)
        {
            if (View.SidebarSliver.InvokeRequired)
            {
                // BeginInvoke is asynchronous, so the calling worker does not wait. The method
                // then re-enters itself on the UI thread with the same state.
                // ParameterizedThreadStart is used only as a delegate type that matches the
                // (object) signature.
                View.SidebarSliver.BeginInvoke(new System.Threading.ParameterizedThreadStart(this.OpenLocalDownloadedItem), state);
                return;
            }

            // If the state is not an Item, or is null, the method returns without doing anything.
            var boxfile = state as Item;
            if (boxfile == null)
            {
                return;
            }
            var hasUploadCapabilities = false;
            // The parent folder is looked up in the crawler's folder structure. If it is not
            // known, no prompt is shown and the flag stays false.
            var boxFolder = _crawler.FolderStructureManager.GetFolder(Helper.GetParentFolderId(boxfile));
            if (boxFolder != null)
            {
                // The flag becomes true exactly when HasPermission reports that the folder lacks
                // Upload. That true value both triggers the prompt below and is passed on to
                // OpenFile.
                hasUploadCapabilities = !boxFolder.HasPermission(BoxnetFolderPermission.Upload);
            }
            var shouldOpenFile = true;
            if (hasUploadCapabilities)
            {
                // Yes keeps shouldOpenFile true; No leaves the file unopened.
                var result = MessageBox.Show(View.SidebarSliver, DirectLinkPermissionMessage, Message, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                BoxnetFileContextMenuController.log.DebugFormat("Received {0}:({1}) locally. Result {2}", boxfile.Path, boxfile.Description, result.ToString());
                if (result != DialogResult.Yes)
                {
                    shouldOpenFile = false;
                }
            }

            if (shouldOpenFile)
            {
                // The factory reads the token each time it is called, so the download uses
                // whatever token is current when OpenFile builds it, along with the path OpenFile
                // supplies.
                _syncFileController.OpenFile(boxfile, hasUploadCapabilities,(boxItem, filePath) => new WebClientDownloadable(string.Format(Api.BoxnetApi.FilesDownloadUri, 
                    _authenticationController.AuthToken.Token, long.Parse(boxItem.Id)), filePath));
            }
        }


        /// <summary>
        /// Builds the tag suffix for the share mail subject. It returns an empty string when no
        /// tags are attached; otherwise it returns SharedTagMessage followed by the tag names
        /// joined by SharedTagSeperator. For tags "a" and "b" the result is SharedTagMessage + "a"
        /// + SharedTagSeperator + "b".
        /// </summary>
        private string AttachTagsToString(Item e)
        {
            string returnTags = string.Empty; 
            IList<Teldera.Entities.Tag> tags = dataStoreManager.ItemTag.GetAttachedTags(e);
            if (tags.Count > 0)
            {
                returnTags += BoxnetApi.SharedTagMessage;
                for (int i = 0; i < tags.Count; i++)
                {
                    // The separator goes before every name except the first, so none trails at the
                    // end.
                    if (i > 0)
                    {
                        returnTags += BoxnetApi.SharedTagSeperator;
                    }
                    returnTags += tags[i].Name;
                }
            }
            return returnTags ;
        }

        /// <summary>
        /// Shares the selected item. It acts only when exactly one item is selected, and it does
        /// not check that item's source. The direct flag picks between a direct link and a
        /// read-only shared link, both built from the same shared token.
        /// </summary>
        private void ShareBoxnetItem(bool direct)
        {
            IList<Item> selectedItems = new List<Item>();
            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                selectedItems.Add(item.DataStoreItem);
            }
            // With no selection, or more than one selected item, nothing happens and no message is
            // shown.
            if (selectedItems.Count == 1)
            {
                var boxfileitem = selectedItems[0];
                try
                {
                    //we try to use the stored shared information, so a item with url for direct share we can reuse it this way
                    string sharedToken = Helper.GetSharedToken(boxfileitem) ?? BoxnetApi.Share(_authenticationController.AuthToken.Token, Target.File, long.Parse(boxfileitem.Id));
                    var LinkShareForm = new LinkShareForm();
                    LinkShareForm.Text = ("share");
                    // Besides the token, the direct link needs the file's extension, taken from
                    // its Description.
                    LinkShareForm.Link = direct ? BoxnetApi.GetDirectSharedLink(sharedToken, FileUtility.GetExtension(boxfileitem.Description)) : BoxnetApi.GetSharedLink(sharedToken);
                    LinkShareForm.LinkDescription = direct ? "direct_share_desc" : "readonly_share_desc";
                    // For "report.pdf" the subject is "report.pdf" followed by the tag suffix from
                    // AttachTagsToString.
                    LinkShareForm.MailSubject = string.Format("{0}", boxfileitem.Description + AttachTagsToString(boxfileitem));
                    var temp = LinkShareForm;
                    temp.ShowDialog(View.Sidebar);
                }
                catch (BoxnetApiException ex)
                {
                    // Only BoxnetApiException is handled here; exceptions of other types are not
                    // caught in this method.
                    log.Error("Error occurs when trying to share boxnet file", ex);
                    Helper.ShowShareErrorMessage(base.View.Sidebar, base.Model);
                }
            }
        }


        /// <summary>
        /// Runs each time the sidebar menu opens. It hides every entry first, then shows entries
        /// based on how many Box.net items are selected, the active page, the single item's
        /// permissions, and whether the clipboard holds something that can be pasted into the
        /// selected folder. It ends by taking a snapshot of the selection for cut and copy.
        /// </summary>
        private void ContextMenuPopup(object sender, EventArgs e)
        {
            foreach (MenuItem mn in _menuItems)
            {
                mn.Visible = false;
            }
            BoxnetFolder m_BoxnetFolder;
            BoxnetFilePermissionsItem boxnetPermission;
            // Box.net entries are considered only when the mouse is over the file items view and
            // something is selected; a popup anywhere else leaves them hidden.
            if (SidebarForm.ContainsMousePosition(ItemsTabController.FileItemsView) && ItemsTabController.FileItemsView.SelectedItems.Count > 0)
            {
                int boxnetItemCount = 0;
                Item selectedItem = null;
                foreach (FileViewItem i in ItemsTabController.FileItemsView.SelectedItems)
                {
                    if (i.DataStoreItem.Source == BoxnetDataSource.Alias)
                    {
                        selectedItem = i.DataStoreItem;
                        boxnetItemCount++;
                        // Counting stops at two, since only "one" or "more than one" matters.
                        // selectedItem is the last Box.net item counted, so with several selected
                        // it is the second one.
                        if (boxnetItemCount > 1) break;
                    }
                }
                if (boxnetItemCount > 0)
                {
                    if (boxnetItemCount == 1)
                    {
                        // With one Box.net item every entry is shown at first. Cut, copy and their
                        // separator are then kept only on the Box.net page.
                        foreach (MenuItem mn in _menuItems)
                        {
                            mn.Visible = true;
                        }
                        _cutItem.Visible = pageController.ActivePageKey == PageType.BoxnetPageKey;
                        _copyItem.Visible = _cutItem.Visible;
                        sep4.Visible = _cutItem.Visible;
                    }
                    else if (boxnetItemCount > 1)
                    {
                        // With several items only open, cut/copy (on the Box.net page) and delete
                        // remain, together with the sep and sep3 separators.
                        _openItem.Visible = true;
                        sep.Visible = true;
                        _cutItem.Visible = pageController.ActivePageKey == PageType.BoxnetPageKey;
                        _copyItem.Visible = _cutItem.Visible;
                        _pasteItem.Visible = true;
                        sep3.Visible = _cutItem.Visible;
                        _delItem.Visible = true;
                    }
                    // Paste is hidden again here for both counts; only the clipboard check further
                    // down can show it.
                    _pasteItem.Visible = false;
                }
                // selectedItem is null when no Box.net item was selected, so permissions are
                // checked only when at least one was found.
                if (selectedItem != null && _crawler != null)
                {
                    m_BoxnetFolder = this._crawler.FolderStructureManager.GetFolder(Helper.GetParentFolderId(selectedItem));

                    // The permission string travels in the item's Data as a
                    // BoxnetFilePermissionsItem. When it is absent or empty, open-folder and
                    // rename keep whatever Enabled value an earlier popup set, since only Visible
                    // is reset above.
                    boxnetPermission = selectedItem.Data as BoxnetFilePermissionsItem;
                    if (boxnetPermission != null && !string.IsNullOrEmpty(boxnetPermission.Permissions))
                    {
                        if (m_BoxnetFolder != null)
                        {
                            log.DebugFormat("Current BoxnetFolder {0}", m_BoxnetFolder.Name);
                            log.DebugFormat("Current BoxnetFolder {0}", m_BoxnetFolder.Id);
                        }
                        log.DebugFormat("Current BoxnetFile {0}", selectedItem.Id);
                        log.DebugFormat("Current BoxnetFile {0}", selectedItem.Description);
                        log.DebugFormat("Current BoxnetFile.Permissions {0}", boxnetPermission.Permissions); 
                        // Open-folder is tied to the Commenting permission and rename to the
                        // Rename permission, each checked by Helper.HasPermission against the raw
                        // permission string.
                        _openFolderItem.Enabled = Helper.HasPermission(boxnetPermission.Permissions, BoxnetFolderPermission.Commenting);
                        _renameItem.Enabled = Helper.HasPermission(boxnetPermission.Permissions, BoxnetFolderPermission.Rename);
                    }
                }
            }

            // Paste is decided only when a folder is selected in the tree and the Box.net page is
            // active. The target folder is the selected tree node's Tag.
            if (SidebarForm.ContainsMousePosition(ItemsTabController.FileItemsView))
            {
                if (_folderView == null || _folderView.SelectedNode == null || pageController.ActivePageKey != PageType.BoxnetPageKey)
                {
                    return;
                }
                // The cast requires the selected node's Tag to be a BoxnetFolder.
                var targetFolder = (BoxnetFolder)_folderView.SelectedNode.Tag;
                // Folders on the clipboard are checked before files, in the same order
                // PasteInBoxnet uses.
                if (_ccpController.Folders.Count > 0)
                {
                    var sourceFolder = _ccpController.Folders[0];
                    // A folder can be pasted only into a target that is not the folder itself, not
                    // one of its children, and not its current parent; a folder with no Parent is
                    // never offered. For example, folder A under Root hides paste on Root and on
                    // A's subfolders but shows it on a sibling folder C.
                    if (sourceFolder.Id != targetFolder.Id && !_crawler.IsChildFolder(sourceFolder, targetFolder) && sourceFolder.Parent != null && sourceFolder.Parent.Id != targetFolder.Id)
                    {
                        _pasteItem.Visible = true;
                    }
                }
                else if (_ccpController.Files.Count > 0)
                {
                    // For files, paste is shown as soon as one file's parent differs from the
                    // target. If every file already sits in the target, paste stays hidden.
                    foreach (Item file in _ccpController.Files)
                    {
                        if (Helper.GetParentFolderId(file) != targetFolder.Id)
                        {
                            _pasteItem.Visible = true;
                            break;
                        }
                    }
                }
            }
            // The snapshot is refreshed only when cut or copy is visible; otherwise the earlier
            // snapshot stays in place.
            if (_copyItem.Visible || _cutItem.Visible)
            {
                _selectedFileViewItems = new List<FileViewItem>(ItemsTabController.FileItemsView.SelectedItems);
            }
        }

        /// <summary>
        /// Starts a separate process for each selected Box.net item, using a direct link built from
        /// the item's parent folder id and its numeric id, so the system's default handler opens
        /// each one.
        /// </summary>
        private void Open(object e, EventArgs a)
        {
            var itemsToOpen = new List<Item>();
            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    itemsToOpen.Add(item.DataStoreItem);
                }
            }
            foreach (var boxnetFile in itemsToOpen)
            {
                Process.Start(BoxnetApi.GetFileDirectLink(Helper.GetParentFolderId(boxnetFile), long.Parse(boxnetFile.Id)));
            }
        }

        /// <summary>
        /// Only the first Box.net item is handled: the loop breaks after one attempt, whether it
        /// succeeded or failed. Failures are logged, not shown to the user.
        /// </summary>
        private void OpenFolder(object e, EventArgs a)
        {
            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    var boxnetFile = item.DataStoreItem;
                    try
                    {
                        macOsFileOperation.SetFile(long.Parse(boxnetFile.Id), boxnetFile.Description, boxnetFile.Path);
                        macOsFileOperation.Execute();
                        break;
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("Fail to open folder of Boxnet file {0}:{1}, {2}", boxnetFile.Description, boxnetFile.Id, ex.Message);
                        break;
                    }
                }
            }
        }

        //start the url to the folder of item storing in box.net
        private void OpenBrowserFolder(object e, EventArgs a)
        {
            var itemsToOpen = new List<Item>();
            //get current select file in the file mode of boxfile
            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    itemsToOpen.Add(item.DataStoreItem);
                }
            }
            //load the url of the folder and let windows to handle the url ... 
            if (itemsToOpen.Count == 1)
            {
                // Reached only when exactly one Box.net item is selected; with two or more the
                // handler does nothing. The link opens the file's parent folder, not the file
                // itself.
                var boxnetFile = itemsToOpen[0];
                //open the folder url in browser
                Process.Start(BoxnetApi.GetFolderDirectLink(Helper.GetParentFolderId(boxnetFile)));
            }
        }

        /// <summary>
        /// Works like cut, but registers the snapshot's Box.net items as copied through
        /// SetCopyFiles.
        /// </summary>
        private void CopyFilesToStage(object e, EventArgs a)
        {
            IList<Item> selectedFiles = new List<Item>();
            foreach (FileViewItem item in this._selectedFileViewItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    selectedFiles.Add(item.DataStoreItem);
                }
            }

            _ccpController.SetCopyFiles(selectedFiles);

        }

        /// <summary>
        /// Pastes whatever the clipboard controller holds into the folder selected in the tree.
        /// When folders are held, only they are processed and the method returns, so files wait for
        /// a later paste.
        /// </summary>
        private void PasteInBoxnet(object e, EventArgs a)
        {
            BoxnetFolder m_BoxnetFolder;

            if (_ccpController.Folders.Count > 0) /** case copy/cut and paste folders to folders */
            {
                // The folder operation always passes CutCopyType.Cut. The dialog returns the ids
                // of the folders it handled, and an empty list brings up the error box.
                IList<string> copiedFoldersIds = new MoveCopyFolderWaitDialog(_ccpController.Folders[0], (BoxnetFolder)_folderView.SelectedNode.Tag, _crawler, CutCopyType.Cut)
                                            .ShowDialogAndCopyOrMoveFolders(base.View.Sidebar);
                if (copiedFoldersIds.Count < 1)
                    MessageBox.Show(base.View.Sidebar, string.Format("espotr_paste_f_alert", _ccpController.Folders[0].Name),
                        "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The held folders are cleared after the attempt, whether it succeeded or not.
                _ccpController.SetCutFolders(new List<BoxnetFolder>());
                return;
            }

            if (_ccpController.Files.Count > 0) /** case copy/cut files to folders */
            {
                m_BoxnetFolder = (BoxnetFolder)_folderView.SelectedNode.Tag;
                IList<Item> items = _ccpController.Files;
                if (items.Count > 0)
                {
                    // Files use the clipboard's own OperationType, so they are moved or copied as
                    // recorded. The dialog returns the ids of the files it processed.
                    IList<string> copiedItemIds = new MoveCopyFilesWaitDialog(items, m_BoxnetFolder, _crawler, _ccpController.OperationType)
                                                .ShowDialogAndCopyOrMoveFiles(base.View.Sidebar);

                    // A count mismatch means some files failed. For example, three items with two
                    // returned ids gives a message naming the one missing item, found by
                    // Helper.GetMisssingItemNames.
                    if (copiedItemIds.Count != items.Count)
                    {

                        var missingItemsStr = "espotr_paste_f_alert" + Environment.NewLine + Helper.GetMisssingItemNames(items, copiedItemIds);
                        MessageBox.Show(base.View.Sidebar, missingItemsStr,
                            "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // The held files are cleared after every file paste, including partial ones.
                _ccpController.SetCutFiles(new List<Item>());
            }

        }

        /// <summary>
        /// Collects the selected Box.net items, asks for confirmation, deletes them on the server
        /// through DeletingItemDialog, then removes from the local data store only the items the
        /// server reported as deleted. Any exception escaping these steps is logged.
        /// </summary>
        private void Delete(object e, EventArgs a)
        {
            var itemsToOpen = new List<Item>();

            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    itemsToOpen.Add(item.DataStoreItem);
                }
            }

            try
            {
                if (MessageBox.Show(this.View.Sidebar, "Are you sure you want to delete selected Box.net files?", "Delete Box.net File", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    var selectedIds = new List<string>();
                    foreach (var item in itemsToOpen)
                    {
                        selectedIds.Add(item.Id);
                    }
                    // Starts empty, so if the dialog throws, the mismatch branch runs: nothing is
                    // removed locally and every item is listed as failed.
                    IList<string> deletedIds = new List<string>();

                    DeletingItemDialog dialog = new DeletingItemDialog(this._authenticationController.AuthToken.Token, selectedIds, Target.File, this._crawler);
                    {
                        try
                        {
                            deletedIds = dialog.ShowDialogAndDeleteItem(this.View.Sidebar);
                        }
                        catch (Exception ex)
                        {
                            log.Error("Cannot delete boxnet files", ex);
                        }
                        finally
                        {
                            // Close has its own try so that a failure while closing is logged
                            // without hiding the delete outcome.
                            try
                            {
                                dialog.Close();
                            }
                            catch (Exception exclose)
                            {
                                log.Error("Cannot close deleting progress dialog", exclose);
                            }
                        }
                    }

                    // On partial success the ids are mapped back to items, and only those are
                    // removed locally. With ids 1, 2 and 3 selected and 1 and 3 returned, items 1
                    // and 3 are removed and item 2 is listed in the message.
                    if (deletedIds.Count != itemsToOpen.Count)
                    {
                        var idAndItemMap = new Dictionary<string, Item>();
                        foreach (var item in itemsToOpen)
                        {
                            // Assigning through the indexer means duplicate ids keep the last item
                            // instead of throwing, as Add would.
                            idAndItemMap[item.Id] = item;
                        }
                        var realDeletedItems = new List<Item>();
                        foreach (var deletedId in deletedIds)
                        {
                            // An id the dialog returns that was not selected makes the indexer
                            // throw KeyNotFoundException, which the outer catch logs.
                            realDeletedItems.Add(idAndItemMap[deletedId]);
                        }
                        dataStoreManager.Item.DeleteItems(realDeletedItems);
                        var missingItemsStr = "Fail to delete these items from server" + Environment.NewLine +
                           Helper.GetMisssingItemNames(itemsToOpen, deletedIds);
                        MessageBox.Show(this.View.Sidebar, missingItemsStr,
                            "Fail To Remove Some Items", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        // Every id came back, so all selected items are removed from the local
                        // store.
                        dataStoreManager.Item.DeleteItems(itemsToOpen);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Error removing files", ex);
            }

        }
        private void GetLink(object e, EventArgs a)
        {
            // Shares the selected item as a read-only link.
            this.ShareBoxnetItem(false);
        }

        private void GetDirectLink(object e, EventArgs a)
        {
            // Shares the selected item as a direct link.
            this.ShareBoxnetItem(true);
        }

        /// <summary>
        /// Renames the first selected Box.net item. The name is split at its last dot:
        /// "report.final.pdf" becomes "report.final" plus ".pdf". Only the part before the dot is
        /// edited, and the extension is added back afterwards. A name whose only dot is at index 0,
        /// such as ".profile", is edited whole with an empty extension.
        /// </summary>
        private void Rename(object e, EventArgs a)
        {
            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    var boxfileitem = item.DataStoreItem;
                    var extension = "";
                    string originalFileNameWithoutExtension = boxfileitem.Description;
                    if (boxfileitem.Description.LastIndexOf(".") > 0)
                    {
                        extension = boxfileitem.Description.Substring(boxfileitem.Description.LastIndexOf("."));
                        originalFileNameWithoutExtension = boxfileitem.Description.Substring(0, boxfileitem.Description.LastIndexOf("."));
                    }
                    // InputBox writes the edited text back through the ref argument. The rename
                    // goes ahead only on OK and when the rebuilt name differs from the current
                    // one.
                    if (InputBox.Show(View.Sidebar, "New Name", "rename", ref originalFileNameWithoutExtension) == DialogResult.OK && originalFileNameWithoutExtension + extension != boxfileitem.Description)
                    {
                        try
                        {
                            lock (boxfileitem)
                            {
                                var waitDialog = new WaitDialog();
                                waitDialog.Show();
                                // Runs when the WaitDialog raises ForegroundThread. It renames on
                                // the server, then fetches the file info again so the item takes
                                // the server's date, name and id before it is saved. Unlike
                                // DoubleClick, it updates the listed item itself, not a copy.
                                EventHandler action = delegate
                                {
                                    long id = long.Parse(boxfileitem.Id);
                                    var boxItem = boxfileitem;
                                    var newName = ((string)originalFileNameWithoutExtension + (string)extension);
                                    try
                                    {
                                        BoxnetApi.Rename(_authenticationController.AuthToken.Token, Target.File, id, newName);
                                        var boxFile = BoxnetApi.GetFileInfo(_authenticationController.AuthToken.Token, id, null);
                                        boxItem.Date = boxFile.Updated;
                                        boxItem.Description = boxFile.Name;
                                        boxItem.Id = boxFile.Id.ToString();
                                        this.dataStoreManager.Item.CreateOrUpdateItem(boxItem);
                                    }
                                    catch (Exception ex)
                                    {
                                        // On failure the error is shown and logged; if Rename
                                        // itself threw, the item's fields have not been changed.
                                        MessageBox.Show("Fail to rename folder: " + ex.Message, BoxnetDataSource.Alias, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        BoxnetFileContextMenuController.log.ErrorFormat("Fail to rename Boxnet file {0}:{1}, {2}", boxItem.Description, boxItem.Id, ex.Message);
                                    }
                                    finally
                                    {
                                        // Invoke runs hide and dispose on the sidebar's UI thread
                                        // and waits for them, on success and failure alike.
                                        View.Sidebar.Invoke(
                                            (EventHandler)delegate
                                            {
                                                waitDialog.Hide();
                                                waitDialog.Dispose();
                                            });
                                    }
                                };
                                waitDialog.ForegroundThread += action;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("Error renaming file: " + originalFileNameWithoutExtension, ex);
                        }
                    }
                    // The loop ends after the first Box.net item, whether it was renamed or the
                    // input was cancelled.
                    break;
                }
            }
        }

        /// <summary>
        /// Handles a row double-click on the first selected Box.net item. Under a WaitDialog it
        /// refreshes that item's details from the server and stores them, closes the dialog, then
        /// passes the refreshed item to OpenLocalDownloadedItem, which returns to the UI thread to
        /// finish opening it.
        /// </summary>
        private void DoubleClick(object e, EventArgs a)
        {
            foreach (FileViewItem item in ItemsTabController.FileItemsView.SelectedItems)
            {
                if (item.DataStoreItem.Source == BoxnetDataSource.Alias)
                {
                    var boxfileitem = item.DataStoreItem;
                    try
                    {
                        lock (boxfileitem)
                        {
                            var waitDialog = new WaitDialog();
                            waitDialog.Show();
                            EventHandler action = delegate
                            {
                                try
                                {
                                    // Works on a deep copy, so the listed item is not changed
                                    // directly; the refreshed copy reaches the store through
                                    // CreateOrUpdateItem.
                                    var boxItem = boxfileitem.GetDeepCopy();
                                    var boxFile = BoxnetApi.GetFileInfo(_authenticationController.AuthToken.Token, long.Parse(boxItem.Id), null);
                                    boxItem.Date = boxFile.Updated;
                                    boxItem.Description = boxFile.Name;
                                    boxItem.Id = boxFile.Id.ToString();
                                    this.dataStoreManager.Item.CreateOrUpdateItem(boxItem);
                                    // The wait dialog is closed before the open step, so any
                                    // prompt raised there is not covered by it.
                                    View.Sidebar.Invoke(
                                        (EventHandler)delegate
                                        {
                                            waitDialog.Hide();
                                            waitDialog.Dispose();
                                        });
                                    // The refreshed copy is passed along, so opening uses the name
                                    // and id just read from the server.
                                    OpenLocalDownloadedItem(boxItem);
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Fail to open file: " + ex.Message + ".", BoxnetDataSource.Alias, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    BoxnetFileContextMenuController.log.ErrorFormat("Fail to open Boxnet file {0}:{1}, {2}", boxfileitem.Description, boxfileitem.Id, ex.Message);
                                }
                                finally
                                {
                                    View.Sidebar.Invoke(
                                        (EventHandler)delegate
                                        {
                                            // The success path has already disposed the dialog, so
                                            // this check keeps the finally block from hiding and
                                            // disposing it a second time.
                                            if (!waitDialog.IsDisposed)
                                            {
                                                waitDialog.Hide();
                                                waitDialog.Dispose();
                                            }
                                        });
                                }
                            };
                            waitDialog.ForegroundThread += action;
                        }
                        break;
                    }
                    catch
                    {
                        // A failure while setting up the wait dialog also ends the loop, without
                        // being logged.
                        break;
                    }
                }
            }
        }
    }
}
