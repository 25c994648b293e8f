/*
 * Adds SharePoint file commands to the sidebar's context menu and carries them out on the file
 * rows selected in the items tab. The constructor builds the menu items, appends them to the
 * sidebar menu, and subscribes to the menu's Popup event and the file view's row double-click;
 * Dispose undoes both. Each time the menu opens, the popup handler hides every item. It then shows
 * a set chosen by how many selected rows come from the crawler's source and whether that single
 * file's Person field is filled. Remote operations run on a wait dialog's background thread, and
 * only after one succeeds is the local data store item replaced by a copy with new Person and Date
 * values, which in turn steers the next popup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Web;
using System.Windows.Forms;
using log4net;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.UI.Controllers;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.Utility;

using Teldera.DataStore;

namespace Teldera.Plugin.DataSource.SharePoint {
        /// <summary>
        /// Keeps no selection state of its own: every handler re-reads
        /// itemsTabController.FileItemsView.SelectedItems when it runs, so the files acted on are
        /// those selected at click time, not when the menu opened.
        /// </summary>
        public class FileContextMenuController {
                private readonly MenuItem menuItemOpen;
                private readonly MenuItem menuItemOpenInBrowser;
                private readonly MenuItem menuItemShowLocationInExplorer;
                private readonly MenuItem menuItemSave;
                private readonly MenuItem menuItemCheckOut;
                private readonly MenuItem menuItemCheckIn;
                private readonly MenuItem menuItemUndoCheckOut;
                private readonly MenuItem menuItemRename;
                private readonly MenuItem menuItemDelete;
                private readonly MenuItem menuItemSendLink;
                /// <summary>
                /// Fixed display order of the context menu, separators included. The same array
                /// drives the hide-all step in the popup handler and the removal loop in Dispose,
                /// so a new command must be added here to be shown, hidden and cleaned up.
                /// </summary>
                private readonly MenuItem[] menuItems;
                private readonly View view;
                private readonly Model model;
                private readonly ConfigurationController configurationController;
                private readonly DataStoreManager dataStore;
                private readonly ItemsTabController itemsTabController;
                private readonly Crawler crawler;

                /// <summary>
                /// Plain "-" captions, which WinForms draws as separator lines; they sit in
                /// menuItems like the commands and are hidden and shown with them.
                /// </summary>
                private readonly MenuItem menuItemSeparator1 = new MenuItem("-");
                private readonly MenuItem menuItemSeparator2 = new MenuItem("-");
                private readonly MenuItem menuItemSeparator3 = new MenuItem("-");

                /// <summary>
                /// One static logger shared by every instance of this controller.
                /// </summary>
                private static readonly ILog logger = LogManager.GetLogger(typeof(FileContextMenuController));
                /// <summary>
                /// Stores the collaborators, creates each menu item with its click handler, and
                /// only then attaches the items and event handlers to the view. The event hooks are
                /// what Dispose later removes.
                /// </summary>
                public FileContextMenuController(View view, Model model, ConfigurationController configurationController, DataStoreManager dataStoreManager, ItemsTabController itemsTabController, Crawler crawler)
                {
                        this.view = view;
                        this.model = model;
                        this.configurationController = configurationController;
                        this.dataStore = dataStoreManager;
                        this.itemsTabController = itemsTabController;
                        this.crawler = crawler;

                        menuItemOpenInBrowser = new MenuItem(Strings.OpenInBrowser, FileContextMenuControllerMenuItemOpenInBrowserClick);
                        menuItemOpen = new MenuItem(Strings.EditFile, OpenFileClick);
                        menuItemCheckIn = new MenuItem(Strings.CheckInFile, CheckInClickEvent);
                        // Check-out acts only on the first SharePoint item of the selection; the
                        // popup shows this command only when exactly one such item is selected and
                        // it has no Person set.
                        menuItemCheckOut = new MenuItem(Strings.CheckOutFile, delegate
                        {
                                var selectedItems = GetSelectedDataStoreItems();
                                if (selectedItems.Count == 0) {
                                        return;
                                }
                                var dataStoreItem = selectedItems[0];
                                // The site configuration is looked up by the item's root site URL
                                // and supplies the site URL, credentials and username used below.
                                var siteConfiguration = configurationController.GetSiteConfiguration(dataStoreItem.GetRootSiteUrl());
                                var waitDialog = new WaitDialog(Strings.CheckOutFileTitle, Strings.CheckingOutFileWaitText);
                                // Runs on the wait dialog's background thread. A false return or
                                // an exception only sets OperationFailed, and the finally block
                                // always closes the dialog so the modal ShowDialog below returns
                                // even when the call throws.
                                waitDialog.BackgroundThread += delegate
                                {
                                        try {
                                                // The web service call gets the site URL,
                                                // credentials built from the site configuration, and
                                                // the item's Id, which this class also uses as the
                                                // file's URL for the browser, download and link
                                                // commands.
                                                if (!SharePointApi.CheckOutFile(siteConfiguration.SiteUrl, siteConfiguration.SiteUrl.GetWebServiceCredentials(siteConfiguration), dataStoreItem.Id, false, DateTime.Now.ToString())) {
                                                        waitDialog.OperationFailed = true;
                                                }
                                        } catch (Exception ex) {
                                                waitDialog.OperationFailed = true;
                                                logger.Error(@"Check out command fails", ex);
                                        } finally {
                                                waitDialog.Close();
                                        }
                                };
                                // ShowDialog blocks the UI thread until the background delegate
                                // closes the dialog, so OperationFailed is final by the time it is
                                // read on the next line.
                                waitDialog.ShowDialog(view.Sidebar);
                                if (waitDialog.OperationFailed) {
                                        MessageBox.Show(view.Sidebar, Strings.CheckOutFileFailedText, Strings.CheckOutFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                }
                                // The local record changes only after the server call succeeded. A
                                // shallow copy gets the configured username as Person and the
                                // current time as Date, and UpdateItem swaps it in for the old
                                // item; a non-empty Person is what makes the next popup offer
                                // check-in and undo instead of check-out.
                                var newDataStoreItem = dataStoreItem.GetShallowCopy();
                                newDataStoreItem.Person = siteConfiguration.Username;
                                newDataStoreItem.Date = DateTime.Now;
                                dataStore.Item.UpdateItem(dataStoreItem, newDataStoreItem);
                        });
                        menuItemUndoCheckOut = new MenuItem(Strings.UndoCheckOutFile, UndoCheckOutClickEvent);
                        menuItemRename = new MenuItem(Strings.RenameFile, delegate
                        {
                                // Rename also uses only the first SharePoint item; the popup shows
                                // it only when exactly one is selected.
                                var selectedItems = GetSelectedDataStoreItems();
                                if (selectedItems.Count == 0) {
                                        return;
                                }
                                var dataStoreItem = selectedItems[0];
                                // name and originalName start equal. InputBox edits name in place
                                // through ref, while originalName keeps the value it is compared
                                // with, so a cancelled or unchanged dialog starts no work at all.
                                var name = FileUtility.RemoveFileExtension(dataStoreItem.Description);
                                var originalName = FileUtility.RemoveFileExtension(dataStoreItem.Description);
                                // Only OK continues; any other result leaves the file untouched.
                                if (InputBox.Show(view.Sidebar, Strings.RenameFile, Strings.MessageRenameFile, ref name) == DialogResult.OK) {
                                        if (name != originalName) {
                                                var waitDialog = new WaitDialog(Strings.RenameFile, Strings.MoveRenameFile);
                                                waitDialog.BackgroundThread += delegate
                                                {
                                                        try {
                                                                //Fix title name
                                                                if (dataStoreItem.Description.Contains(".")) {
                                                                        // The dialog edited the bare name, so everything
                                                                        // from the last dot of the original description is
                                                                        // appended again. Example: description
                                                                        // "Report.v2.docx" and typed "Summary" give ".docx"
                                                                        // from LastIndexOf and a new name "Summary.docx"; a
                                                                        // description with no dot leaves the typed name as
                                                                        // it is.
                                                                        name = name + dataStoreItem.Description.Substring(dataStoreItem.Description.LastIndexOf("."));
                                                                }
                                                                // The rename goes through the crawler with the item
                                                                // and the full new name; a false return is handled
                                                                // the same way as an exception.
                                                                if (!crawler.RenameFile(dataStoreItem, name)) {
                                                                        waitDialog.OperationFailed = true;
                                                                }
                                                        } catch (Exception ex) {
                                                                waitDialog.OperationFailed = true;
                                                                logger.Error(Strings.RenameFileFailedText, ex);
                                                        } finally {
                                                                waitDialog.Close();
                                                        }
                                                };
                                                waitDialog.ShowDialog(view.Sidebar);
                                                // The failure message is shown on the UI thread
                                                // after the modal dialog has returned; success shows
                                                // nothing.
                                                if (waitDialog.OperationFailed) {
                                                        MessageBox.Show(view.Sidebar, Strings.RenameFileFailedText, Strings.RenameFile, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                        }
                                }
                        });
                        menuItemSave = new MenuItem(Strings.DownloadFile, DownloadFileClick);
                        menuItemSendLink = new MenuItem(Strings.EmailSharePointLink, EmailLinkClickEvent);
                        menuItemShowLocationInExplorer = new MenuItem(Strings.ShowSharePointInExplorer, ExploreFolderClick);
                        menuItemDelete = new MenuItem(Strings.DeleteFile, DeleteFileClick);

                        // This order is the order on screen. Separator1 follows the
                        // open/explore/save group, separator2 follows the send-link entry, and
                        // separator3 follows the check-in commands.
                        menuItems = new[] { menuItemOpen, menuItemOpenInBrowser, menuItemShowLocationInExplorer, menuItemSave, menuItemSeparator1, menuItemSendLink, menuItemSeparator2,
                                menuItemCheckOut, menuItemCheckIn, menuItemUndoCheckOut, menuItemSeparator3, menuItemRename, menuItemDelete
                        };

                        // The items are appended after whatever entries the sidebar menu already
                        // holds; they do not replace them.
                        view.Sidebar.ContextMenu.MenuItems.AddRange(menuItems);
                        // Popup fires each time the menu opens, so visibility is recomputed
                        // against the current selection and mouse position.
                        view.Sidebar.ContextMenu.Popup += FileContextMenuControllerContextMenuPopup;
                        // A double-click on a row bypasses the menu entirely and goes straight to
                        // the open command.
                        itemsTabController.FileItemsView.RowDoubleClick += FileContextMenuControllerFileViewDoubleClick;
                }

                #region IDisposable Members
                /// <summary>
                /// Reverses the constructor. Handlers are detached first so no popup or
                /// double-click reaches items that are being removed; then each item is taken out
                /// of the sidebar menu and disposed.
                /// </summary>
                public void Dispose()
                {
                        view.Sidebar.ContextMenu.Popup -= FileContextMenuControllerContextMenuPopup;
                        itemsTabController.FileItemsView.RowDoubleClick -= FileContextMenuControllerFileViewDoubleClick;
                        foreach (var menuItem in menuItems) {
                                view.Sidebar.ContextMenu.MenuItems.Remove(menuItem);
                                menuItem.Dispose();
                        }
                }

                #endregion

                /// <summary>
                /// Returns a list containing the selected DataStoreItems of the sharepoint plugin that represent files
                /// </summary>
                /// <returns></returns>
                private IList<Item> GetSelectedDataStoreItems()
                {
                        // Keeps selection order and keeps only rows whose Source equals
                        // Crawler.ITEM_SOURCE, so rows from other sources are ignored. It returns
                        // an empty list, never null, when nothing qualifies, and the Count == 0
                        // guards in the handlers test exactly that.
                        IList<Item> dataStoreItems = new List<Item>();
                        foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                        dataStoreItems.Add(fileViewItem.DataStoreItem);
                                }
                        }

                        return dataStoreItems;
                }

                /// <summary>
                /// Decides which entries appear: none unless the mouse is over the file view with a
                /// selection, every entry with a check state toggle for exactly one SharePoint
                /// file, and a reduced set for two or more.
                /// </summary>
                private void FileContextMenuControllerContextMenuPopup(object sender, EventArgs e)
                {
                        //Start question menu item status to visible = false
                        foreach (var menuItem in menuItems) {
                                // Everything starts hidden, so a popup over another part of the
                                // sidebar, or over a selection with no SharePoint file, shows none
                                // of these entries.
                                menuItem.Visible = false;
                        }
                        // ContainsMousePosition limits these commands to menus opened over the
                        // file list; a non-empty selection is also required before rows are
                        // counted.
                        if (SidebarForm.ContainsMousePosition(itemsTabController.FileItemsView) && itemsTabController.FileItemsView.SelectedItems.Count > 0) {
                                //Recognize only one Sharepoints files are selected
                                int countSharepointFile = 0;
                                Item dataStoreItem = null;

                                foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                        if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                                dataStoreItem = fileViewItem.DataStoreItem;
                                                // The loop stops as soon as a second SharePoint row
                                                // is found, so countSharepointFile ends at 0, 1 or
                                                // 2, and dataStoreItem is the only match when the
                                                // count is 1.
                                                if (++countSharepointFile > 1) {
                                                        break;
                                                }
                                        }
                                }

                                /*For a single sharepoint file type*/
                                if (countSharepointFile == 1) {
                                        foreach (MenuItem menuItem in menuItems) {
                                                // Every entry is made visible first, and the
                                                // check-out group is then narrowed by the file's
                                                // state below.
                                                menuItem.Visible = true;
                                        }

                                        // This class sets Person to the site username on check-out
                                        // and clears it on check-in and undo, so a non-empty
                                        // Person here means the file is treated as checked out.
                                        if (!dataStoreItem.Person.IsNullOrEmpty()) { //Checked out (Only this file)                          
                                                //Show check in command, but hide check out command
                                                menuItemCheckIn.Visible = true;
                                                menuItemUndoCheckOut.Visible = true;
                                                menuItemCheckOut.Visible = false;
                                        } else { //Not Checked out                             
                                                //Show check out command, but hide check in command
                                                menuItemCheckIn.Visible = false;
                                                menuItemUndoCheckOut.Visible = false;
                                                menuItemCheckOut.Visible = true;
                                        }
                                        // Returning here keeps the multi-file branch below from
                                        // running for a single file.
                                        return;
                                }

                                /*For multiple sharepoint files type*/
                                if (countSharepointFile > 1) {
                                        //Show only open in browser, show location and delete
                                        menuItemOpenInBrowser.Visible = true;
                                        // Each of the commands shown for two or more files loops
                                        // over every selected SharePoint item. The other commands
                                        // act only on the first item, and open and save are hidden
                                        // as well.
                                        menuItemShowLocationInExplorer.Visible = true;
                                        menuItemSeparator1.Visible = true;
                                        menuItemDelete.Visible = true;
                                }
                        }
                }

                /// <summary>
                /// Opens every selected SharePoint file one after another, each behind its own
                /// modal cancelable wait dialog. Each open goes through a network connection to the
                /// item's Path, made with the stored credentials of its root site.
                /// </summary>
                private void OpenFileClick(object sender, EventArgs e)
                {
                        foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                        string username;
                                        string password;
                                        // The credentials are read on the UI thread before the
                                        // background delegate captures them.
                                        configurationController.SitesConfiguration.GetCredentials(fileViewItem.DataStoreItem.GetRootSiteUrl(),
                                                                                                   out username, out password);
                                        //Convert the url to UNC and the forward '/' to back slashes
                                        var uncFileName = SharePointApi.ConvertToUncPath(fileViewItem.DataStoreItem.Id);
                                        logger.DebugFormat("Opening file with location {0}", uncFileName);

                                        var waitDialog = new CancelableWaitDialog { Message = Strings.ConnectToRemotePath };
                                        // Shared between the background delegate and its error
                                        // branch; throughout this method null means success and
                                        // any other value is the error text to show.
                                        string connectError = null;
                                        waitDialog.BackgroundThread += delegate
                                        {
                                                // The connection is made to the item's Path, not to
                                                // the UNC file name, and the return value is the
                                                // error text or null.
                                                connectError = WindowsNetworking.ConnectToRemotePath(fileViewItem.DataStoreItem.Path, username, password);
                                                if (connectError == null) {//Connected successfully
                                                        try {
                                                                // Process.Start hands the UNC path to the shell,
                                                                // which opens it with the associated application.
                                                                // Only a Win32Exception is turned into an error
                                                                // message here.
                                                                System.Diagnostics.Process.Start(uncFileName);
                                                        } catch (Win32Exception ex) {
                                                                logger.Error(@"Failed to open the file", ex);
                                                                connectError = ex.Message;
                                                        } finally {
                                                                // The connection is dropped in finally once the
                                                                // start call returns, whether or not it threw.
                                                                WindowsNetworking.DisconnectFromRemotePath(fileViewItem.DataStoreItem.Path);
                                                        }
                                                }
                                                // The dialog is closed before any error is reported,
                                                // so the message box does not appear behind the wait
                                                // dialog.
                                                waitDialog.Close();
                                                if (connectError != null) {//Connection failured
                                                        // This code is still on the background thread, so
                                                        // the message box is marshalled to the sidebar's UI
                                                        // thread with Invoke.
                                                        view.Sidebar.Invoke((EventHandler)delegate
                                                        {
                                                                var message = Strings.CantOpenFileText + string.Format(Strings.ConnectFailVersionText,
                                                                                                                       fileViewItem.DataStoreItem.Description,
                                                                                                                       connectError);
                                                                MessageBox.Show(view.Sidebar, message,
                                                                                Strings.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                        });
                                                        logger.ErrorFormat("Can't open the file {0}. Connection to remote path failed with error: {1}", uncFileName, connectError);
                                                }
                                        };
                                        // Modal, so the next selected file is not handled until
                                        // this one's background work has closed the dialog.
                                        waitDialog.ShowDialog(view.Sidebar);
                                }
                        }
                }

                /// <summary>
                /// Opens every selected SharePoint file by its Id URL. UrlPathEncode escapes
                /// characters such as spaces in the path before the URL is handed to Process.Start,
                /// which opens it with the system's default handler.
                /// </summary>
                private void FileContextMenuControllerMenuItemOpenInBrowserClick(object sender, EventArgs e)
                {
                        foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                        //Opening a file in browser
                                        Process.Start(HttpUtility.UrlPathEncode(fileViewItem.DataStoreItem.Id));
                                }
                        }
                }

                /// <summary>
                /// Downloads only the first selected SharePoint file. The user picks a local path,
                /// and the transfer then runs in a separate progress form.
                /// </summary>
                private void DownloadFileClick(object sender, EventArgs e)
                {
                        logger.Debug("Open in browser action");
                        //Only download the first file
                        Item dataStoreItem = null;
                        foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                        //Download a file
                                        dataStoreItem = fileViewItem.DataStoreItem;
                                        break;
                                }
                        }
                        if (dataStoreItem == null) {
                                return;
                        }

                        // The extension of the description, passed through SafeSubstring(0, -1),
                        // fills the Strings.FileType filter template. The dialog starts with the
                        // description as file name and asks before overwriting an existing file.
                        var extension = FileUtility.GetExtension(dataStoreItem.Description).SafeSubstring(0, -1);
                        var saveFileDialog = new SaveFileDialog {
                                Filter = string.Format(Strings.FileType, extension),
                                OverwritePrompt = true,
                                FileName = dataStoreItem.Description
                        };
                        // Cancelling the save dialog returns before any download object is
                        // created.
                        if (DialogResult.OK != saveFileDialog.ShowDialog(view.Sidebar)) {
                                return;
                        }
                        var fileName = saveFileDialog.FileName;
                        var downloadInfo = new DownloadInfo {
                                FileName = fileName,
                                Item = dataStoreItem,
                                Owner = view.Sidebar
                        };
                        // The root site's configuration creates the web client that fetches the
                        // item's Id URL into the chosen file.
                        var siteConfiguration = configurationController.GetSiteConfiguration(dataStoreItem.GetRootSiteUrl());
                        var downloadFileProgressForm = new DownloadFileProgressForm(
                                new WebClientDownloadable(dataStoreItem.Id, fileName, siteConfiguration.CreateWebClient()),
                                downloadInfo);
                        // Show is modeless, so this method returns at once while the progress form
                        // carries on with the download.
                        downloadFileProgressForm.Show(view.Sidebar);
                }

                /// <summary>
                /// Opens a link-sharing form for the first selected SharePoint file only. The
                /// item's Id serves as the link and its description is formatted into the mail
                /// subject.
                /// </summary>
                private void EmailLinkClickEvent(object sender, EventArgs e)
                {
                        foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                        var mailLinkForm = new LinkShareForm {
                                                Text = Strings.MM_File_SendLink,
                                                Link = fileViewItem.DataStoreItem.Id,
                                                LinkDescription = Strings.LinkFileText,
                                                MailSubject = string.Format(Strings.MyBrowserSendMailSubject, fileViewItem.DataStoreItem.Description)
                                        };

                                        mailLinkForm.ShowDialog(view.Sidebar);
                                        // The break stops after one dialog, even when more
                                        // SharePoint files are selected.
                                        break;
                                }
                        }
                }

                /// <summary>
                /// Checks in the first selected SharePoint file with comments entered by the user;
                /// the popup shows this command only when that file has a Person set.
                /// </summary>
                private void CheckInClickEvent(object sender, EventArgs e)
                {
                        var selectedItems = GetSelectedDataStoreItems();
                        if (selectedItems.Count == 0) {
                                return;
                        }
                        var dataStoreItem = selectedItems[0];
                        // Starts empty, so the input box opens with no text, and the value it
                        // returns becomes the check-in comment.
                        string comments = string.Empty;
                        // Only OK continues; cancelling skips both the server call and the local
                        // update.
                        if (InputBox.Show(view.Sidebar, Strings.CheckInFileTitle, Strings.CheckInFileMessageCommentsText, false, ref comments) == DialogResult.OK) {
                                var siteConfiguration = configurationController.GetSiteConfiguration(dataStoreItem.GetRootSiteUrl());
                                var waitDialog = new WaitDialog(Strings.CheckInFileTitle, Strings.CheckingInFileWaitText);
                                waitDialog.BackgroundThread += delegate
                                {
                                        try {
                                                // The check-in is always sent as a major check-in
                                                // carrying the typed comments.
                                                if (!SharePointApi.CheckInFile(siteConfiguration.SiteUrl, siteConfiguration.SiteUrl.GetWebServiceCredentials(siteConfiguration), dataStoreItem.Id, comments, CheckInType.MajorCheckIn)) {
                                                        waitDialog.OperationFailed = true;
                                                }
                                        } catch (Exception ex) {
                                                waitDialog.OperationFailed = true;
                                                logger.Error(@"Check in command", ex);
                                        } finally {
                                                waitDialog.Close();
                                        }
                                };
                                waitDialog.ShowDialog(view.Sidebar);
                                if (waitDialog.OperationFailed) {
                                        MessageBox.Show(view.Sidebar, Strings.CheckingInFileErrorText, Strings.CheckInFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        return;
                                }
                                // After a successful server call, Person is cleared and Date
                                // refreshed, so the next popup offers check-out again.
                                var newDataStoreItem = dataStoreItem.GetShallowCopy();
                                newDataStoreItem.Date = DateTime.Now;
                                newDataStoreItem.Person = String.Empty;
                                dataStore.Item.UpdateItem(dataStoreItem, newDataStoreItem);
                        }
                }

                /// <summary>
                /// Undoes a check-out of the first selected SharePoint file, with the same wait
                /// dialog and failure handling as check-out.
                /// </summary>
                private void UndoCheckOutClickEvent(object sender, EventArgs e)
                {
                        var selectedItems = GetSelectedDataStoreItems();
                        if (selectedItems.Count == 0) {
                                return;
                        }
                        var dataStoreItem = selectedItems[0];
                        var siteConfiguration = configurationController.GetSiteConfiguration(dataStoreItem.GetRootSiteUrl());
                        var waitDialog = new WaitDialog(Strings.UndoCheckOutFileTitle, Strings.UndoCheckingOutFileWaitText);
                        waitDialog.BackgroundThread += delegate
                        {
                                try {
                                        if (!SharePointApi.UndoCheckOutFile(siteConfiguration.SiteUrl, siteConfiguration.SiteUrl.GetWebServiceCredentials(siteConfiguration), dataStoreItem.Id)) {
                                                waitDialog.OperationFailed = true;
                                        }
                                } catch (Exception ex) {
                                        waitDialog.OperationFailed = true;
                                        logger.Error(@"Undo check out command fails", ex);
                                } finally {
                                        waitDialog.Close();
                                }
                        };
                        waitDialog.ShowDialog(view.Sidebar);
                        if (waitDialog.OperationFailed) {
                                MessageBox.Show(view.Sidebar, Strings.UndoCheckOutFileFailedText, Strings.UndoCheckOutFileTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                        }
                        // Same local update as check-in: Person cleared and Date set to now,
                        // applied only after the server call succeeded.
                        var newDataStoreItem = dataStoreItem.GetShallowCopy();
                        newDataStoreItem.Person = String.Empty;
                        newDataStoreItem.Date = DateTime.Now;
                        dataStore.Item.UpdateItem(dataStoreItem, newDataStoreItem);
                }

                /// <summary>
                /// Deletes every selected SharePoint file after one confirmation, one wait dialog
                /// per file, in selection order.
                /// </summary>
                private void DeleteFileClick(object sender, EventArgs e)
                {
                        var selectedItems = GetSelectedDataStoreItems();
                        if (selectedItems.Count == 0) {
                                return;
                        }
                        // A single Yes/No question covers all selected files; any answer but Yes
                        // deletes nothing.
                        if (DialogResult.Yes == MessageBox.Show(view.Sidebar, Strings.DeleteFileConfirmText, Strings.DeleteFileTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
                                foreach (var dataStoreItem in selectedItems) {
                                        try {
                                                // The copy gives each background delegate its own
                                                // captured variable instead of the loop variable.
                                                var item = dataStoreItem;
                                                var waitDialog = new WaitDialog(Strings.DeleteFileTitle, Strings.DeletingFileWaitText);
                                                waitDialog.BackgroundThread += delegate
                                                {
                                                        try {
                                                                // Deletion goes through the crawler; a false return
                                                                // counts as a failure, like an exception.
                                                                if (!crawler.DeleteFile(item)) {
                                                                        waitDialog.OperationFailed = true;
                                                                }
                                                        } catch (Exception ex) {
                                                                waitDialog.OperationFailed = true;
                                                                logger.Error(@"Delete file fails", ex);
                                                        } finally {
                                                                waitDialog.Close();
                                                        }
                                                };
                                                waitDialog.ShowDialog(view.Sidebar);
                                                // A failure names the file in its message, and the
                                                // loop then goes on with the next item instead of
                                                // stopping.
                                                if (waitDialog.OperationFailed) {
                                                        MessageBox.Show(view.Sidebar, Strings.DeleteFileFailedText + item.Description, Strings.DeletingFileWaitText, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                }
                                        } catch (Exception ex) {
                                                // Catches exceptions raised outside the background
                                                // work, such as while building or showing the
                                                // dialog; they are logged and the loop moves on.
                                                logger.Error(@"Delete command fails", ex);
                                        }
                                }
                        }
                }

                /// <summary>
                /// Shows each selected SharePoint file in the file explorer. It connects to the
                /// item's Path with the root site's credentials exactly as the open command does,
                /// and uses the item's UNC path.
                /// </summary>
                private void ExploreFolderClick(object sender, EventArgs e)
                {
                        foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems) {
                                if (fileViewItem.DataStoreItem.Source == Crawler.ITEM_SOURCE) {
                                        //Convert the url to the equivalent network path ussing  UNC and replacing the forward '/' by back slashes
                                        //"file://SERVER/.../"
                                        var uncFileName = SharePointApi.ConvertToUncPath(fileViewItem.DataStoreItem.Id);
                                        logger.DebugFormat("Opening file with location {0}", uncFileName);
                                        string username;
                                        string password;
                                        configurationController.SitesConfiguration.GetCredentials(fileViewItem.DataStoreItem.GetRootSiteUrl(),
                                                                                                   out username, out password);
                                        string connectError = null;
                                        var waitDialog = new CancelableWaitDialog { Message = Strings.ConnectToRemotePath };
                                        waitDialog.BackgroundThread += delegate
                                        {
                                                // The connection goes to the item's Path, and a null
                                                // return means it succeeded.
                                                connectError = WindowsNetworking.ConnectToRemotePath(fileViewItem.DataStoreItem.Path, username, password);
                                                if (connectError == null) {
                                                        try {
                                                                // FileUtility.ShowInExplorer gets the UNC path; only
                                                                // a Win32Exception from it becomes the error text.
                                                                FileUtility.ShowInExplorer(uncFileName);
                                                        } catch (Win32Exception ex) {
                                                                logger.Error(@"Exploring the file all locations", ex);
                                                                connectError = ex.Message;
                                                        } finally {
                                                                // The connection is released in finally, whether or
                                                                // not showing the file threw.
                                                                WindowsNetworking.DisconnectFromRemotePath(fileViewItem.DataStoreItem.Path);
                                                        }
                                                }
                                                waitDialog.Close();
                                                if (connectError != null) {
                                                        // The error is shown through Invoke on the sidebar
                                                        // because this delegate runs on the background
                                                        // thread.
                                                        view.Sidebar.Invoke((EventHandler)delegate
                                                        {
                                                                var message = Strings.ProblemExploreFilestoreTitle + string.Format(Strings.ConnectFailVersionText,
                                                                                                                       fileViewItem.DataStoreItem.Description,
                                                                                                                       connectError);
                                                                MessageBox.Show(view.Sidebar, message,
                                                                                Strings.Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                                        });
                                                        logger.ErrorFormat("Can't explore the file {0}. Connection to remote path failed", uncFileName, connectError);
                                                }
                                        };

                                        // Modal, so the selected files are handled one at a time.
                                        waitDialog.ShowDialog(view.Sidebar);
                                }
                        }
                }

                /// <summary>
                /// A double-click runs the open command for every selected SharePoint row, not just
                /// the clicked one, and does not apply the popup's visibility rules.
                /// </summary>
                private void FileContextMenuControllerFileViewDoubleClick(object sender, EventArgs e)
                {
                        OpenFileClick(menuItemOpen, EventArgs.Empty);
                }
        }
}
