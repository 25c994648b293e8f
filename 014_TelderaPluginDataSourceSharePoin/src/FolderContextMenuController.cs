/*
 * Builds the folder tree's part of the sidebar context menu and carries out what each item does.
 * The constructor creates every item, appends them to the sidebar's shared context menu and
 * subscribes to its Popup event. On each popup, OnContextMenuPopup hides all of these items and
 * then shows only those that fit the selected node's Tag: no entity, a SharePointSite, or any
 * other entity. Click handlers read the selected node at click time. Create, rename and delete run
 * the crawler call on a WaitDialog background thread while the dialog is modal, then check
 * OperationFailed after it returns; Dispose takes the items back out of the menu.
 */
namespace Teldera.Plugin.DataSource.SharePoint
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Forms;
    using log4net;
    using Teldera.Plugin.DataSource.SharePoint.API;
    using Teldera.Plugin.DataSource.SharePoint.Configuration;
    using Teldera.Plugin.DataSource.SharePoint.Properties;
    using Teldera.UI.Controls;
    using Teldera.UI.Framework;
    using View = Teldera.UI.Framework.View;

    public class FolderContextMenuController
    {
        private readonly MenuItem administrateSitesMenuItem;
        private readonly MenuItem addSiteMenuItem;
        private readonly MenuItem removeConfigurationMenuItem;
        private readonly MenuItem openInExplorerMenuItem;
        private readonly MenuItem openMenuItem;
        private readonly MenuItem newFolderMenuItem;
        private readonly MenuItem createPictureLibraryMenuItem;
        private readonly MenuItem renameMenuItem;
        private readonly MenuItem deleteMenuItem;
        private readonly MenuItem shareLinkMenuItem;
        private readonly MenuItem refreshMenuItem;
        private readonly MenuItem crawlSitesMenuItem;
        /// <summary>
        /// Every item in display order. This one array drives adding, hiding on each popup, removal
        /// and disposal, so an item left out of it is never shown, hidden or disposed.
        /// </summary>
        private readonly MenuItem[] menuItems;
        private readonly View view;
        private readonly Model model;
        private readonly ConfigurationController configurationController;
        private readonly EnhancedTreeView folderView;
        private readonly Crawler crawler;
        /// <summary>
        /// A MenuItem whose text is "-" is drawn by WinForms as a separator line; these are shown
        /// and hidden with the groups they divide.
        /// </summary>
        private readonly MenuItem administrateSitesSeparatorMenuItem = new MenuItem("-");
        private readonly MenuItem renameSeparatorMenuItem = new MenuItem("-");
        private readonly MenuItem removeConfigurationSeparatorMenuItem = new MenuItem("-");
        private readonly MenuItem refreshSeparatorMenuItem = new MenuItem("-");
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderContextMenuController));

        /// <summary>
        /// All items are attached to view.Sidebar.ContextMenu here, so the sidebar and its context
        /// menu must already exist. Handlers capture this and read the tree's selection only when
        /// clicked.
        /// </summary>
        public FolderContextMenuController(View view, Model model, ConfigurationController configurationController, EnhancedTreeView folderView, Crawler crawler)
        {
            this.view = view;
            this.model = model;
            this.configurationController = configurationController;
            this.folderView = folderView;
            this.crawler = crawler;

            this.administrateSitesMenuItem = new MenuItem(Resources.AdministrateSites, (sender, args) => this.configurationController.ShowSitesManagementForm(this.view.Sidebar));

            this.addSiteMenuItem = new MenuItem(Resources.AddNewSite, (sender, args) => this.configurationController.ShowAddSiteForm(this.view.Sidebar));

            this.removeConfigurationMenuItem = new MenuItem(Resources.RemoveConfiguration, new EventHandler(this.OnRemoveConfiguration));

            this.openInExplorerMenuItem = new MenuItem(Resources.OpenInExplorer, new EventHandler(this.OnOpenInExplorer));

            // Hands the entity's Path to Process.Start, which lets the shell pick the program that
            // opens it.
            this.openMenuItem = new MenuItem(Resources.Open, (sender, args) => Process.Start(((SharePointEntity)this.folderView.SelectedNode.Tag).Path));

            this.newFolderMenuItem = new MenuItem(Resources.NewFolder, new EventHandler(this.OnCreateFolder));

            // Shares OnCreateFolder with the new-folder item, which tells the two apart by
            // comparing the sender against this field.
            this.createPictureLibraryMenuItem = new MenuItem(Resources.CreatePictureLibrary, new EventHandler(this.OnCreateFolder));

            this.renameMenuItem = new MenuItem(Resources.RenameEntity, (sender, args) =>
            {
                // The entity is expected to be either a document library or a folder. Any other
                // type takes its name from the base entity below.
                var entity = this.folderView.SelectedNode.Tag as SharePointEntity;

                var currentName = string.Empty;
                if (entity is SharePointDocumentLibrary)
                {
                    currentName = (entity as SharePointDocumentLibrary).Name;
                }
                else
                {
                    currentName = entity.Name;
                }

                // InputBox.Show writes the user's text back into currentName by ref, so the
                // original is kept here. Comparing the two skips the server call when OK is
                // pressed with the name unchanged.
                var previousName = currentName;

                var result = InputBox.Show(this.view.Sidebar, Resources.Rename, Resources.EnterNewName, ref currentName);
                if (result == DialogResult.OK && currentName != previousName)
                {
                    // The BackgroundThread handler is attached before ShowDialog, which blocks
                    // this thread until the handler calls Close.
                    var waitDialog = new WaitDialog(Resources.Rename, Resources.RenameInProgress);

                    // Read on the UI thread before the dialog opens. With "as", the value is null
                    // whenever the node above the selection is not a site, such as a folder inside
                    // a library.
                    var parent = this.folderView.SelectedNode.Parent.Tag as SharePointSite;

                    waitDialog.BackgroundThread += (threadSender, threadArgs) =>
                        {
                            try
                            {
                                // A false return and a thrown exception both set OperationFailed,
                                // and only the exception is logged. The finally closes the dialog
                                // in every case, so ShowDialog always returns.
                                if (!this.crawler.RenameFolder(entity, parent, previousName, currentName))
                                {
                                    waitDialog.OperationFailed = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                waitDialog.OperationFailed = true;
                                Log.Error(Resources.ErrorRenamingEntity, ex);
                            }
                            finally
                            {
                                waitDialog.Close();
                            }
                        };

                    waitDialog.ShowDialog(this.view.Sidebar);

                    // Read only after the modal dialog has closed, so the flag set on the
                    // background thread is final by then.
                    if (waitDialog.OperationFailed)
                    {
                        MessageBox.Show(this.view.Sidebar, Resources.RenameFailed, Resources.Rename, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            });

            this.deleteMenuItem = new MenuItem(Resources.DeleteEntity, (sender, args) =>
            {
                var entity = this.folderView.SelectedNode.Tag as SharePointEntity;

                // Nothing is sent to the server unless the user answers Yes.
                if (DialogResult.Yes == MessageBox.Show(this.view.Sidebar, Resources.ConfirmFolderDeletion, Resources.Delete, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    var waitDialog = new WaitDialog(Resources.Delete, Resources.DeletingFolder);

                    // Taken from the parent tree node exactly as in rename, so it is null when
                    // that node is not a site.
                    var parent = this.folderView.SelectedNode.Parent.Tag as SharePointSite;

                    waitDialog.BackgroundThread += (threadSender, threadArgs) =>
                        {
                            try
                            {
                                if (!this.crawler.DeleteFolder(entity, parent))
                                {
                                    waitDialog.OperationFailed = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                waitDialog.OperationFailed = true;
                                Log.Error(Resources.ErrorDeletingEntity, ex);
                            }
                            finally
                            {
                                waitDialog.Close();
                            }
                        };

                    waitDialog.ShowDialog(this.view.Sidebar);

                    if (waitDialog.OperationFailed)
                    {
                        MessageBox.Show(this.view.Sidebar, Resources.TheFolderWasNotDeleted, Resources.Delete, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            });

            // The shared link is the entity's Path, and the mail subject puts the entity's Name
            // into the ShareLinkFrom format string.
            this.shareLinkMenuItem = new MenuItem(Resources.ShareSharepointLink, (sender, args) =>
                {
                    var linkShareForm = new LinkShareForm();
                    linkShareForm.Text = Resources.ShareLink;
                    linkShareForm.Link = ((SharePointEntity)this.folderView.SelectedNode.Tag).Path;
                    linkShareForm.LinkDescription = Resources.SharepointLink;
                    linkShareForm.MailSubject = string.Format(Resources.ShareLinkFrom, ((SharePointEntity)this.folderView.SelectedNode.Tag).Name);

                    linkShareForm.ShowDialog(this.view.Sidebar);
                });

            this.refreshMenuItem = new MenuItem(Resources.Refresh, new EventHandler(this.OnRefreshFolder));

            // Runs straight from the click handler, with no wait dialog around it.
            this.crawlSitesMenuItem = new MenuItem(Resources.CrawlSites, (sender, args) => this.crawler.CrawlSites());

            // Array order is menu order. The separators split site administration, sharing,
            // editing, configuration removal and refresh into groups.
            this.menuItems = new[]
                       {
                           this.addSiteMenuItem, this.administrateSitesMenuItem, this.openMenuItem, this.openInExplorerMenuItem, this.newFolderMenuItem, this.createPictureLibraryMenuItem, this.administrateSitesSeparatorMenuItem, this.shareLinkMenuItem,
                           this.renameSeparatorMenuItem, this.renameMenuItem, this.deleteMenuItem, this.removeConfigurationSeparatorMenuItem, this.removeConfigurationMenuItem, this.refreshSeparatorMenuItem, this.refreshMenuItem, this.crawlSitesMenuItem
                       };
            // AddRange appends after whatever items the shared menu already holds, so other parts
            // of the sidebar keep their own entries.
            view.Sidebar.ContextMenu.MenuItems.AddRange(this.menuItems);
            view.Sidebar.ContextMenu.Popup += this.OnContextMenuPopup;
        }

        /// <summary>
        /// Unsubscribes from Popup first, then removes and disposes only this controller's items.
        /// Items that other code placed in the same menu are left alone.
        /// </summary>
        public void Dispose()
        {
            this.view.Sidebar.ContextMenu.Popup -= this.OnContextMenuPopup;
            foreach (var menuItem in this.menuItems)
            {
                this.view.Sidebar.ContextMenu.MenuItems.Remove(menuItem);
                menuItem.Dispose();
            }
        }

        /// <summary>
        /// Menu items keep their Visible and DefaultItem values between popups, so everything is
        /// hidden first. If the checks below fail, none of these items appear and only other
        /// entries in the shared menu remain.
        /// </summary>
        private void OnContextMenuPopup(object sender, EventArgs e)
        {
            foreach (var menuItem in this.menuItems)
            {
                menuItem.Visible = false;
            }

            // Requires the mouse to be over the folder tree, so a right-click elsewhere in the
            // sidebar shows none of these items. It also needs a visible, non-empty tree with a
            // selected node.
            if (SidebarForm.ContainsMousePosition(this.folderView) && this.folderView.Visible && this.folderView.Nodes.Count > 0 && this.folderView.SelectedNode != null)
            {
                // A node without an entity offers only site management and crawling, with "add
                // site" as the bold default item.
                if (this.folderView.SelectedNode.Tag == null)
                {
                    this.addSiteMenuItem.Visible = true;
                    this.administrateSitesMenuItem.Visible = true;

                    // DefaultItem is set on all three candidates in each branch because a value
                    // left from an earlier popup would otherwise persist.
                    this.addSiteMenuItem.DefaultItem = true;
                    this.openMenuItem.DefaultItem = false;
                    this.openInExplorerMenuItem.DefaultItem = false;
                    this.refreshSeparatorMenuItem.Visible = true;
                    this.crawlSitesMenuItem.Visible = true;
                }
                else if (this.folderView.SelectedNode.Tag is SharePointSite)
                {
                    // SiteMenu
                    this.openMenuItem.Visible = true;

                    this.addSiteMenuItem.DefaultItem = false;
                    this.openMenuItem.DefaultItem = true;
                    this.openInExplorerMenuItem.DefaultItem = false;

                    this.addSiteMenuItem.DefaultItem = false;
                    this.newFolderMenuItem.Visible = true;
                    // On a site, OnCreateFolder makes a document library, so the shared item is
                    // renamed here; the other branch sets the text back to NewFolder.
                    this.newFolderMenuItem.Text = Resources.NewDocumentLibrary;
                    this.createPictureLibraryMenuItem.Visible = true;
                    this.shareLinkMenuItem.Visible = true;
                    this.crawlSitesMenuItem.Visible = true;
                    this.administrateSitesSeparatorMenuItem.Visible = true;
                    this.refreshSeparatorMenuItem.Visible = true;

                    // Configuration removal appears only when a stored configuration exists for
                    // this site's Path.
                    if (this.configurationController.GetSiteConfiguration(((SharePointEntity)this.folderView.SelectedNode.Tag).Path) != null)
                    {
                        this.removeConfigurationMenuItem.Visible = true;
                        this.removeConfigurationSeparatorMenuItem.Visible = true;
                    }
                }
                else
                {
                    // DocMenu
                    this.openInExplorerMenuItem.Visible = true;
                    this.openMenuItem.Visible = true;

                    this.addSiteMenuItem.DefaultItem = false;
                    this.openMenuItem.DefaultItem = false;
                    this.openInExplorerMenuItem.DefaultItem = false;

                    this.newFolderMenuItem.Visible = true;
                    this.newFolderMenuItem.Text = Resources.NewFolder;
                    // Already hidden by the reset above; the picture library action is offered
                    // only on site nodes.
                    this.createPictureLibraryMenuItem.Visible = false;
                    this.renameMenuItem.Visible = true;
                    this.deleteMenuItem.Visible = true;
                    this.shareLinkMenuItem.Visible = true;
                    // Refresh is shown only for a library or a folder, because OnRefreshFolder
                    // passes the tag to the crawler as an entity.
                    this.refreshMenuItem.Visible = this.folderView.SelectedNode.Tag is SharePointDocumentLibrary || this.folderView.SelectedNode.Tag is SharePointFolder;
                    this.crawlSitesMenuItem.Visible = true;
                    this.administrateSitesSeparatorMenuItem.Visible = true;
                    this.renameSeparatorMenuItem.Visible = true;
                    this.refreshSeparatorMenuItem.Visible = true;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes the stored configuration keyed by the site's Path. A
        /// success message appears only when DeleteSiteConfiguration returns true. A false result
        /// shows nothing, and exceptions are only logged.
        /// </summary>
        private void OnRemoveConfiguration(object sender, EventArgs e)
        {
            try
            {
                if (DialogResult.Yes == MessageBox.Show(this.view.Sidebar, Resources.AreYouSureAboutRemovingSiteConfiguration, Resources.ConfirmConfigurationRemoval, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    var siteUrl = ((SharePointEntity)this.folderView.SelectedNode.Tag).Path;
                    if (this.configurationController.DeleteSiteConfiguration(siteUrl))
                    {
                        MessageBox.Show(this.view.Sidebar, Resources.ConfigurationSuccessfulyRemoved, Resources.ConfirmConfigurationRemoval, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Resources.ErrorRemovingConfiguration, ex);
            }
        }

        /// <summary>
        /// Maps the entity to a network path with the stored credentials and starts Explorer on its
        /// UNC form. All of this happens on a CancelableWaitDialog background thread.
        /// </summary>
        private void OnOpenInExplorer(object sender, EventArgs e)
        {
            var entity = (SharePointEntity)this.folderView.SelectedNode.Tag;

            string username, password;
            // Credentials are looked up by the entity's RootSiteUrl, so every folder under one
            // root site uses the same account.
            this.configurationController.SitesConfiguration.GetCredentials(entity.RootSiteUrl, out username, out password);

            var uri = API.SharePointApi.ConvertToUncPath(entity.Path);
            Log.DebugFormat("OpenFolder on document {0}", uri);

            // Holds an error message, not an exception object. Null means every step so far has
            // worked.
            string openFolderException = null;
            var waitDialog = new CancelableWaitDialog { Message = Resources.OpeningFolderInExplorer };

            waitDialog.BackgroundThread += (threadSender, threadArgs) =>
                {
                    // First tries the entity's Path as given. Only if that returns an error
                    // message is the UNC form tried, and the second result replaces the first.
                    openFolderException = WindowsNetworking.ConnectToRemotePath(entity.Path, username, password);

                    if (openFolderException != null)
                    {
                        openFolderException = WindowsNetworking.ConnectToRemotePath(uri, username, password);
                    }

                    if (openFolderException == null)
                    {
                        try
                        {
                            // Explorer always gets the UNC path, whichever of the two connection
                            // attempts succeeded.
                            Process.Start(uri);
                        }
                        catch (Win32Exception win32Exception)
                        {
                            Log.Error(Resources.CouldNotStartExplorer, win32Exception);
                            openFolderException = win32Exception.Message;
                        }
                        finally
                        {
                            // Runs whether Process.Start starts Explorer or throws.
                            WindowsNetworking.DisconnectFromRemotePath(uri);
                        }
                    }

                    // Closes the wait dialog before any error is shown, so ShowDialog on the UI
                    // thread returns.
                    waitDialog.Close();

                    if (openFolderException != null)
                    {
                        // This code runs on the background thread, so the message box is
                        // marshalled to the sidebar's UI thread through Invoke.
                        this.view.Sidebar.Invoke(new EventHandler((invokeSender, invokeArgs) => MessageBox.Show(this.view.Sidebar, string.Format(Resources.CouldNotOpenFolder, entity.Name, openFolderException), Resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Error)));

                        Log.ErrorFormat("Impossible d'ouvrir le dossier {0}.\r\nException: {1}", uri, openFolderException);
                    }
                };

            waitDialog.ShowDialog(this.view.Sidebar);
        }

        /// <summary>
        /// The type of the new folder depends on the clicked item and the selection. The picture
        /// library item gives PictureLibrary. Otherwise a SharePointSite selection gives
        /// DocumentLibrary, for example "new document library" on a site node, and anything else
        /// gives NormalFolder.
        /// </summary>
        private void OnCreateFolder(object sender, EventArgs e)
        {
            var clickedItem = sender;
            // The sender and the selected entity are captured on the UI thread, so the background
            // thread does not read the tree.
            var selectedEntity = this.folderView.SelectedNode.Tag as SharePointEntity;

            var folderName = string.Empty;
            // Proceeds only on OK. folderName then holds the text the user entered.
            if (InputBox.Show(this.view.Sidebar, Resources.NewFolderName, Resources.EnterNewName, ref folderName) == DialogResult.OK)
            {
                var waitDialog = new WaitDialog(Resources.NewFolder, Resources.CreatingNewFolder);

                waitDialog.BackgroundThread += (threadSender, threadArgs) =>
                    {
                        try
                        {
                            var folderType = SharePointFolderType.NormalFolder;
                            if (clickedItem == this.createPictureLibraryMenuItem)
                            {
                                folderType = SharePointFolderType.PictureLibrary;
                            }
                            else if (selectedEntity is SharePointSite)
                            {
                                folderType = SharePointFolderType.DocumentLibrary;
                            }

                            if (!this.crawler.CreateFolder(selectedEntity, folderName, folderType))
                            {
                                waitDialog.OperationFailed = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            waitDialog.OperationFailed = true;
                            Log.Error(Resources.ErrorCreatingNewFolder, ex);
                        }
                        finally
                        {
                            waitDialog.Close();
                        }
                    };

                waitDialog.ShowDialog(this.view.Sidebar);

                if (waitDialog.OperationFailed)
                {
                    MessageBox.Show(this.view.Sidebar, Resources.NewFolderCreationFailed, Resources.NewFolder, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    // After success, selects the first child node whose text equals the new name.
                    // If the tree has no such child yet, the selection stays on the parent.
                    foreach (TreeNode node in this.folderView.SelectedNode.Nodes)
                    {
                        if (node.Text == folderName)
                        {
                            this.folderView.SelectedNode = node;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tag is cast with "as", so a tag that is not a SharePointEntity reaches RefreshFolder
        /// as null.
        /// </summary>
        private void OnRefreshFolder(object sender, EventArgs e)
        {
            this.crawler.RefreshFolder(this.folderView.SelectedNode.Tag as SharePointEntity);
        }
    }
}
