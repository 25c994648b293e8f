/*
 * Adds attachment actions for files from this plugin to the sidebar's shared context menu:
 * download, rename and delete. It also handles double-clicks on file rows, which open an
 * attachment. Init takes the page, items-tab and sync-file controllers from the controller map,
 * builds the three menu items and hooks the menu's Popup event and the file list's RowDoubleClick
 * event. Each popup hides every item and then shows or enables them again from the current
 * selection and the account's per-parent-type modify permissions. Rename and delete first call the
 * remote service through progress dialogs, and only then change the local data store. Dispose
 * unhooks the events and removes the items, so it must run before the sidebar menu outlives this
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.Utility;
using Teldera.DataStore;
using Peldetix.Roughneck.Entities;
using Peldetix.Roughneck.WebServices;

using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Roughneck.Controllers
{
   /// <summary>
   /// Constructed with the crawler, configuration controller and data store manager, but it needs
   /// Init before it can do anything, because the view and the peer controllers only arrive there.
   /// </summary>
   public class FileContextMenuController : BaseController
   {
      public const string NAME = "RoughneckFileContextMenuController";
      /// <summary>
      /// Title and prompt for the question shown when a user double-clicks an attachment they are
      /// allowed to modify.
      /// </summary>
      private static readonly string UPLOAD_FILE_TITLE = "Roughneck Attachment";
      private static readonly string UPLOAD_FILE_MSG = string.Concat("The attachment has not yet been downloaded from Roughneck, or it is not up to date.",
         Environment.NewLine, "Would you like to upload the current version of the file to Roughneck and replace the existing copy?");

      /// <summary>
      /// In order: download (item1), rename (item2) and delete (item3). Popup uses these fields to
      /// set visibility, enabled state and the default item for each one.
      /// </summary>
      private MenuItem item1;
      private MenuItem item2;
      private MenuItem item3;

      private PageController _pageController;
      private ItemsTabController itemsTabController;
      private SyncFileController syncFileController;
      /// <summary>
      /// Source of each account's CrawlerData, whose ModifyAttachmentIn* flags decide whether
      /// rename and delete are enabled.
      /// </summary>
      private readonly Crawler _crawler;
      private readonly ConfigurationController _configurationController;
      private readonly DataStoreManager _dataStoreManager;
      private static readonly ILog _logger = LogManager.GetLogger(typeof(FileContextMenuController));

      /// <summary>
      /// The same three items as an array, used to append them to the shared menu, to reset them on
      /// each popup and to remove them in Dispose.
      /// </summary>
      private MenuItem[] _items;

      public FileContextMenuController(Crawler crawler, ConfigurationController configurationController, DataStoreManager dataStoreManager)
         : base("FileContextMenuController")
      {
         _crawler = crawler;
         _configurationController = configurationController;
         _dataStoreManager = dataStoreManager;
      }

      public override void Init(Model model, View view, IDictionary<string, IController> controllers)
      {
         base.Init(model, view, controllers);

         // The controller map must hold entries under all three names; the casts assume each entry
         // has the matching type.
         _pageController = (PageController) controllers[PageController.NAME];
         itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];
         syncFileController = (SyncFileController)controllers[SyncFileController.NAME];

         // Download: asks for a save path and then starts a non-modal progress form that fetches
         // the attachment with the token of the account that owns it.
         item1 = new MenuItem(Resources.Menu_FileContext_DownloadFile, delegate(object e, EventArgs t)
         {
            // The menu is only shown with this item visible while at least one file is selected,
            // so the first selected row is the target.
            Item item = ((FileViewItem) Helper.GetFirstFileViewItem(itemsTabController.FileItemsView.SelectedItems)).DataStoreItem;

            var saveTo = new SaveFileDialog();
            // The dialog's filter pattern is built from the extension of the attachment's
            // Description, which also serves as the suggested file name.
            var extensions = StringUtility.SafeSubstring(
               FileUtility.GetExtension(item.Description), 0, -1);
            saveTo.Filter = string.Format("All Files (*{0})|*{0}", extensions);
            saveTo.OverwritePrompt = true;
            saveTo.FileName = item.Description;

            // If the user cancels, nothing is downloaded and no progress form is created.
            if (DialogResult.OK != saveTo.ShowDialog(View.Sidebar))
               return;

            string fileName = saveTo.FileName;

            DownloadInfo downloadInfo = new DownloadInfo()
            {
               FileName = fileName,
               Item = item,
               Owner = View.Sidebar,
            };

            // The account name is parsed from the item itself, so each download uses that
            // account's own authentication token.
            string accountName = Helper.ParseAccountName(item);
            string token = this._configurationController.GetAuthenticationTokenByAccount(accountName);
            
            DownloadFileProgressForm downloadFileProgressForm = 
               new DownloadFileProgressForm(new WebServiceDownloadable(token, Helper.ParseRoughneckItemId(item), fileName), downloadInfo);
            downloadFileProgressForm.Show(View.Sidebar);
         });

         // Rename is enabled only while exactly one file is selected on the items page and its
         // parent type allows modification.
         item2 = new MenuItem(Resources.Menu_FileContext_RenameFile, RenameRoughneckFileMethod);

         // This item runs the delete handler. It is also the only item shown for a multi-file
         // selection.
         item3 = new MenuItem(Resources.Menu_FileContext_UploadFile, DeleteRoughneckFilesMethod);
         
         _items = new[] {item1, item2, item3};

         // The items are appended to a context menu that other controllers also fill, which is why
         // Popup hides them and Dispose removes them.
         View.Sidebar.ContextMenu.MenuItems.AddRange(_items);
         View.Sidebar.ContextMenu.Popup += Popup;

         itemsTabController.FileItemsView.RowDoubleClick += OnRowDoubleClick;
      }

      public override void Dispose()
      {
         // Calls from a background thread are sent to the sidebar's UI thread, where the same
         // method runs again and takes the else branch.
         if (View.Sidebar.InvokeRequired)
         {
            View.Sidebar.Invoke(new System.Threading.ThreadStart(Dispose));
         }
         else if (!Disposed)
         {
            base.Dispose();

            View.Sidebar.ContextMenu.Popup -= Popup;

            itemsTabController.FileItemsView.RowDoubleClick -= OnRowDoubleClick;

            // Each item is removed from the shared menu before it is disposed, so the menu never
            // keeps a disposed item.
            foreach (MenuItem menuItem in _items)
            {
               View.Sidebar.ContextMenu.MenuItems.Remove(menuItem);
               menuItem.Dispose();
            }
         }
      }

      /// <summary>
      /// Runs just before the context menu opens. It decides which of the three items appear, based
      /// on the selection, the active page and permissions.
      /// </summary>
      private void Popup(object e, EventArgs t)
      {
         // Hide all the items
         foreach (MenuItem menuItem in _items)
         {
            menuItem.Visible = false;
            menuItem.DefaultItem = false;
         }

         // Single selection: this applies only when the mouse is over the file list and the one
         // selected file comes from this plugin.
         if (SidebarForm.ContainsMousePosition(itemsTabController.FileItemsView) &&
             itemsTabController.FileItemsView.SelectedItems.Count == 1 &&
             ((FileViewItem) Helper.GetFirstFileViewItem(itemsTabController.FileItemsView.SelectedItems)).DataStoreItem.Source == Helper.PLUGIN_NAME)
         {
            // On the items page all three items are shown. On any other page only download is
            // offered.
            if (_pageController.ActivePageKey == ItemsTabController.PAGE_KEY)
            {
                foreach (MenuItem menuItem in _items)
                {
                    menuItem.Visible = true;
                }
                item1.DefaultItem = true;

                Item item = ((FileViewItem)Helper.GetFirstFileViewItem(itemsTabController.FileItemsView.SelectedItems)).DataStoreItem;
                CrawlerData crawlerData = _crawler.GetCrawlerDataByAccount(Helper.ParseAccountName(item));

                AttachmentParentType attachmentParentType = Helper.ParseParentType(item);

                // Rename and delete are enabled only for parent types Location, Equipment or
                // WorkOrder whose matching account flag is Yes. Any other parent type leaves both
                // disabled.
                item2.Enabled = item3.Enabled = (attachmentParentType == AttachmentParentType.Location && crawlerData.ModifyAttachmentInLocation == AuthorizationType.Yes) ||
                                (attachmentParentType == AttachmentParentType.Equipment && crawlerData.ModifyAttachmentInEquipment == AuthorizationType.Yes) ||
                                (attachmentParentType == AttachmentParentType.WorkOrder && crawlerData.ModifyAttachmentInWorkOrder == AuthorizationType.Yes);

                }
            else
            {
                item1.Visible = true;
                item1.DefaultItem = true;
            }
         }

         // Multi selection: this applies only on the items page. The first selected file must come
         // from this plugin, and then every selected file is checked.
         if (SidebarForm.ContainsMousePosition(itemsTabController.FileItemsView) &&
            itemsTabController.FileItemsView.SelectedItems.Count > 1 &&
            ((FileViewItem)Helper.GetFirstFileViewItem(itemsTabController.FileItemsView.SelectedItems)).DataStoreItem.Source == Helper.PLUGIN_NAME && 
             _pageController.ActivePageKey == ItemsTabController.PAGE_KEY)
         {
             bool showRWItem = true, enableRWItem = true;

             // Every file must come from this plugin for delete to be shown. Delete is enabled
             // only if every file passes the same permission test. For example, with one Location
             // file allowed and one WorkOrder file not allowed, delete is visible but disabled.
             foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems)
             {
                 // If any file comes from another source, the loop stops and delete stays hidden.
                 if (((FileViewItem) fileViewItem).DataStoreItem.Source != Helper.PLUGIN_NAME)
                 {
                     showRWItem = false;
                     break;
                 }

                 CrawlerData crawlerData = _crawler.GetCrawlerDataByAccount(Helper.ParseAccountName(((FileViewItem)fileViewItem).DataStoreItem));

                 AttachmentParentType attachmentParentType = Helper.ParseParentType(((FileViewItem)fileViewItem).DataStoreItem);

                 enableRWItem &= ((attachmentParentType == AttachmentParentType.Location && crawlerData.ModifyAttachmentInLocation == AuthorizationType.Yes) ||
                                (attachmentParentType == AttachmentParentType.Equipment && crawlerData.ModifyAttachmentInEquipment == AuthorizationType.Yes) ||
                                (attachmentParentType == AttachmentParentType.WorkOrder && crawlerData.ModifyAttachmentInWorkOrder == AuthorizationType.Yes));
             }

             // Rename and download stay hidden here because they act on the first selected file
             // only.
             if (showRWItem)
             {
                 item3.Visible = true;
                 item3.Enabled = enableRWItem;

                 //since this function can be invoked by right clicking the mouse, set the deault item when multi selected.
                 item3.DefaultItem = true;
             }
         }
      }

      /// <summary>
      /// Opens the first selected file that comes from this plugin; every other selected row is
      /// ignored.
      /// </summary>
      private void OnRowDoubleClick(object e, EventArgs t)
      {
          foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems)
          {
              // Rows from other sources are skipped, so a double-click on a selection with no
              // plugin files does nothing.
              if (((FileViewItem)fileViewItem).DataStoreItem.Source == Helper.PLUGIN_NAME)
              {
                  Item item = fileViewItem.DataStoreItem;
                  CrawlerData crawlerData = _crawler.GetCrawlerDataByAccount(Helper.ParseAccountName(item));

                  AttachmentParentType attachmentParentType = Helper.ParseParentType(item);

                  bool readWriteAuthorization = (attachmentParentType == AttachmentParentType.Location && crawlerData.ModifyAttachmentInLocation == AuthorizationType.Yes) ||
                                  (attachmentParentType == AttachmentParentType.Equipment && crawlerData.ModifyAttachmentInEquipment == AuthorizationType.Yes) ||
                                  (attachmentParentType == AttachmentParentType.WorkOrder && crawlerData.ModifyAttachmentInWorkOrder == AuthorizationType.Yes);
                  // Without modify permission no question is asked and the file is opened with the
                  // negated permission passed on. With permission, the user's Yes or No decides.
                  bool isReadWrite = true;
                  if (readWriteAuthorization)
                  {
                      DialogResult result = MessageBox.Show(View.SidebarSliver, UPLOAD_FILE_MSG, UPLOAD_FILE_TITLE,
                          MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                      _logger.DebugFormat("Roughnek_Debug : attachment file: {0}/{1}, result: {2}", item.Path, item.Description, result);
                      isReadWrite = DialogResult.Yes == result;
                  }

                  // Answering No ends the handler without opening the file.
                  if (!isReadWrite)
                      break;

                  // The factory receives the item and a target file name and builds a downloadable
                  // that uses that item's own account token.
                  syncFileController.OpenFile(item, !readWriteAuthorization,
                      (item_, fileName) =>
                      {
                          string accountName = Helper.ParseAccountName(item_);
                          string token = this._configurationController.GetAuthenticationTokenByAccount(accountName);
                          return new WebServiceDownloadable(token, Helper.ParseRoughneckItemId(item_), fileName);
                      });

                  // Only one file is opened per double-click.
                  break;
              }
          }
      }

      /// <summary>
      /// Renames the first selected attachment remotely and then stores the new Description
      /// locally. Only the base name is edited, so the extension is kept.
      /// </summary>
      private void RenameRoughneckFileMethod(object e, EventArgs t)
      {
          Item item = ((FileViewItem) Helper.GetFirstFileViewItem(itemsTabController.FileItemsView.SelectedItems)).DataStoreItem;

          string oldFileName = item.Description;
          string extension, 
                 oldName;
          // Example: "report.v2.pdf" gives extension ".pdf" and old name "report.v2"; if the user
          // enters "summary", the new name is "summary.pdf".
          if (System.IO.Path.HasExtension(oldFileName))
          {
              extension = System.IO.Path.GetExtension(oldFileName);
              oldName = oldFileName.Substring(0, oldFileName.LastIndexOf(extension));
          }
          else
          {
              extension = string.Empty;
              oldName = oldFileName;
          }

          string name = oldName;
          try
          {
              // If the user cancels or leaves the name unchanged, no remote call is made.
              if (InputBox.Show(View.Sidebar, "Rename File", "New name:", ref name) == DialogResult.OK && oldName != name)
              {
                  string newFileName = name + extension;
                  RenamingFileDialog fileRenamingDialog = new RenamingFileDialog(Helper.ParseRoughneckItemId(item), newFileName, _configurationController.GetAuthenticationTokenByAccount(Helper.ParseAccountName(item)));
                  bool isSucceeded = false;
                  try
                  {
                      // The dialog performs the remote rename and reports success. If it throws,
                      // the error is logged and the method returns without a message box or a
                      // store update.
                      isSucceeded = fileRenamingDialog.ShowDialogAndRenameFolder(View.Sidebar);
                  }
                  catch (Exception ex1)
                  {
                      _logger.Error(@"Failed to rename the file.", ex1);
                      // The finally block still closes the dialog before this return takes effect.
                      return;
                  }
                  finally
                  {
                      try
                      {
                          fileRenamingDialog.Close();
                      }
                      catch (Exception ex)
                      {
                          _logger.Error(@"Failed to close the RenameWorkOrderDialog.", ex);
                      }
                  }

                  // A false result leaves the local item untouched and tells the user the rename
                  // failed.
                  if (!isSucceeded)
                  {
                      MessageBox.Show(View.Sidebar, string.Format("The file '{0}' could not be renamed in Roughneck.", oldFileName), "Rename Failed",
                                  MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
                  else
                  {
                      // The stored item is looked up by source, type and id before the in-memory
                      // item's Description is changed. Both are then passed to UpdateItem.
                      Item renamedItem = _dataStoreManager.Item.GetItem(item.Source, Teldera.Entities.ItemType.File, item.Id);
                      item.Description = newFileName;
                      _dataStoreManager.Item.UpdateItem(renamedItem, item);
                  }
              }
          }
          catch (Exception ex)
          {
              _logger.Error(@"Exception is caught while rename the file - " + oldFileName, ex);
          }
      }

      /// <summary>
      /// Deletes every selected attachment from the remote service. Only the files the service
      /// reports as deleted are then removed from the local store.
      /// </summary>
      private void DeleteRoughneckFilesMethod(object e, EventArgs t)
      {
          IList<Item> items = new List<Item>();
          foreach (FileViewItem fileViewItem in itemsTabController.FileItemsView.SelectedItems)
             items.Add(fileViewItem.DataStoreItem);

          try
          {
             // Anything except OK aborts before any tokens are read or any request is made.
             if (DialogResult.OK !=
                 MessageBox.Show(View.Sidebar, "Are you sure you want to delete the selected files from Roughneck?", "Delete Files",
                                 MessageBoxButtons.OKCancel))
                return;

             // validIds and tokens are parallel lists: index n in each belongs to the same
             // selected item.
             IList<int> validIds = new List<int>();
             // Each attachment is deleted with the token of the account it belongs to.
             IList<string> tokens = new List<string>();
             foreach (Item i in items)
             {
                validIds.Add(Helper.ParseRoughneckItemId(i));
                tokens.Add(_configurationController.GetAuthenticationTokenByAccount(Helper.ParseAccountName(i)));
             }

             IList<int> deletedItemIds = new List<int>();
             // The dialog returns the ids it managed to delete. If it throws, the list stays
             // empty, so no item is removed locally and all of them are reported as failed.
             DeletingItemDialog dialog = new DeletingItemDialog(tokens, validIds);
             try
             {
                deletedItemIds = dialog.ShowDialogAndDeleteItem(View.Sidebar);
             }
             catch (Exception ex)
             {
                _logger.Error(@"Failed to delete the files.", ex);
             }
             finally
             {
                try
                {
                   dialog.Close();
                }
                catch (Exception ex)
                {
                   _logger.Error(@"Failed to close the DeletingItemDialog.", ex);
                }
             }

             // A partial result removes only the confirmed ids. For example, with ids 10, 11 and
             // 12 and a result of [10, 12], items 10 and 12 leave the store and 11 is listed as
             // not deleted.
             if (deletedItemIds.Count != items.Count)
             {
                IDictionary<int, Item> itemsDict = new Dictionary<int, Item>();
                foreach (Item i in items)
                {
                   // Indexing by parsed id lets returned ids map back to their items; if two items
                   // share an id, the later one wins.
                   itemsDict[Helper.ParseRoughneckItemId(i)] = i;
                }

                IList<Item> deletedItems = new List<Item>();
                foreach (int id in deletedItemIds)
                {
                   deletedItems.Add(itemsDict[id]);
                }

                _dataStoreManager.Item.DeleteItems(deletedItems);

                string title = "Delete Failed";
                string message = "The following files could not be deleted from Roughneck:" +
                           Environment.NewLine + Helper.GetMisssingItemNames(items, deletedItemIds);

                MessageBox.Show(View.Sidebar, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
             }
             else
             {
                // When the counts match, every selected item is removed from the store in one
                // call.
                _dataStoreManager.Item.DeleteItems(items);
             }
          }
          catch (Exception ex)
          {
             _logger.Error(@"Exception is caught while deleting the files.", ex);
          }
      }
   }
}
