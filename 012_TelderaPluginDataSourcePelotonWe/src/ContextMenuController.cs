/*
 * Wires an attachment-opening command into the sidebar menu and carries out the open in the
 * background. Init takes the items tab controller from the shared controller map and hooks the
 * menu item and Popup handler into the view, and Dispose unhooks them. A click collects the
 * crawler-sourced selected items and hands each to OpenItem, which fetches the bytes with the
 * configured connection parameters, writes a temporary file and opens it behind a wait dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Entities;
using Teldera.UI.Controllers;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.Utility;
using log4net;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    /// <summary>
    /// Adds an "Open Attachment" entry to the sidebar context menu, offered only for selected items
    /// whose source is the crawler's (Crawler.ITEM_SOURCE).
    /// </summary>
    public class ContextMenuController : BaseController
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ContextMenuController));

        private readonly MenuItem openAttachmentItem;
        private readonly DataStoreManager dataStoreManager;
        private readonly ConfigurationController configController;
        /// <summary>
        /// This is set only in Init, and both the popup and click handlers dereference it, so
        /// neither works before Init has run.
        /// </summary>
        private ItemsTabController itemsTabController;

        public ContextMenuController(DataStoreManager dataStoreManager, ConfigurationController configController) : base("PelotonWellViewContextMenuController")
        {
            this.dataStoreManager = dataStoreManager;
            this.configController = configController;
            // The click handler is attached here at construction, and Dispose detaches it.
            openAttachmentItem = new MenuItem("Open Attachment", OnOpenAttachmentItemClick);
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            // The controller is fetched by the fixed key "ItemsTabController"; if that key is
            // absent, the indexer throws before the menu item is added.
            itemsTabController = (ItemsTabController)controllers["ItemsTabController"];
            view.Sidebar.ContextMenu.MenuItems.Add(openAttachmentItem);
            view.Sidebar.ContextMenu.Popup += OnContextMenuPopup;
        }

        public override void Dispose()
        {
            // The Disposed check keeps a second call from removing the item and handlers again,
            // while base.Dispose is still reached every time.
            if (!Disposed)
            {
                openAttachmentItem.Click -= OnOpenAttachmentItemClick;
                View.Sidebar.ContextMenu.MenuItems.Remove(openAttachmentItem);
                View.Sidebar.ContextMenu.Popup -= OnContextMenuPopup;
            }
            base.Dispose();
        }

        /// <summary>
        /// The item is hidden first so it stays hidden unless the mouse is over the file list and
        /// at least one WellView item is selected.
        /// </summary>
        private void OnContextMenuPopup(object sender, EventArgs e)
        {
            openAttachmentItem.Visible = false;

            if (SidebarForm.ContainsMousePosition(itemsTabController.FileItemsView) && itemsTabController.FileItemsView.SelectedItems.Count > 0)
            {
                // Counting stops once it passes one, because the result only depends on whether
                // there are zero crawler items or some.
                int attachmentCount = 0;
                foreach (FileViewItem selectedItem in itemsTabController.FileItemsView.SelectedItems)
                {
                    if (selectedItem.DataStoreItem.Source == Crawler.ITEM_SOURCE)
                    {
                        attachmentCount++;

                        if (attachmentCount > 1)
                        {
                            break;
                        }
                    }
                }

                // Both branches make the item visible, so any count of one or more shows it.
                if (attachmentCount == 1)
                {
                    openAttachmentItem.Visible = true;
                }
                else if (attachmentCount > 1)
                {
                    openAttachmentItem.Visible = true;
                }
            }
        }

        /// <summary>
        /// Non-WellView items in a mixed selection are skipped, and each WellView item is opened
        /// one after another.
        /// </summary>
        private void OnOpenAttachmentItemClick(object sender, EventArgs e)
        {
            IList<Item> selectedItems = new List<Item>();
            // Matching items are gathered before any is opened, so they are opened one at a time,
            // each with its own wait dialog.
            foreach (BaseSectionViewItem selectedItem in itemsTabController.FileItemsView.SelectedItems)
            {
                if (selectedItem.DataStoreItem.Source == Crawler.ITEM_SOURCE)
                {
                    selectedItems.Add(selectedItem.DataStoreItem);
                }
            }

            foreach (Item item in selectedItems)
            {
                OpenItem(item);
            }
        }

        public void OpenItem(Item item)
        {
            Item secondItem = item;
            // The temporary path is derived from the item's Info and fixed before the background
            // work starts, so the logged path and the saved file are the same.
            string destFilename = FileUtility.GetTempFileName(secondItem.Info);
            log.DebugFormat("Attachment temporarily downloaded to: {0}", destFilename);

            WaitDialog waitDialog = new WaitDialog("Wellview", "Opening attachment...");

            waitDialog.BackgroundThread += delegate
            {
                byte[] fileContent = null;
                try
                {
                    // Any failure while fetching, saving or opening is logged and swallowed, so
                    // the user sees no error. The finally hides the dialog in every case.
                    fileContent = WellViewDatabaseUtility.GetAttachmentContent(configController.ConfigurationProperties.ConnectionParameters, secondItem.Id);
                    FileUtility.SaveToFile(destFilename, fileContent);
                    FileUtility.Open(destFilename);
                }
                catch (Exception ex)
                {
                    log.Error("Error opening attachment.", ex);
                }
                finally
                {
                    waitDialog.Hide();
                }
            };
            waitDialog.ShowDialog(View.Sidebar);
            // The dialog is released once ShowDialog returns after the background delegate has
            // hidden it.
            waitDialog.Dispose();
        }
    }
}
