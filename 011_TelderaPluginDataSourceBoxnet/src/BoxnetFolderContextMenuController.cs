/*
 * Builds the folder commands of the sidebar's right-click menu and runs each one against the
 * BoxnetFolder held in the selected tree node's Tag. The constructor creates the items, appends
 * them to the sidebar's shared context menu and subscribes to its Popup event. Dispose undoes both
 * steps and disposes the items. On each popup every item is hidden first; items are shown again
 * only when the mouse is over a visible, non-empty folder tree with a selection, and paste rules
 * and folder permissions then decide which items are visible or enabled. Long-running work goes
 * through progress dialogs that are handed the crawler, and a paste clears the cut/paste
 * controller afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using log4net;

namespace Teldera.Plugin.DataSource.Boxnet
{
	/// <summary>
	/// Dispose must be called to detach from the shared sidebar menu; until then the items stay in
	/// that menu and the Popup handler stays subscribed.
	/// </summary>
	public class BoxnetFolderContextMenuController
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BoxnetFolderContextMenuController));

		// Drag images of a folder: plain, with its own collaborators, shared through a parent (blank: the art is absent).
		internal static readonly System.Drawing.Image folderIcon = BlankIcon.Create().ToBitmap();
		internal static readonly System.Drawing.Image sharedFolderIcon = BlankIcon.Create().ToBitmap();
		internal static readonly System.Drawing.Image folderSharedThroughParentIcon = BlankIcon.Create().ToBitmap();
		
		private readonly MenuItem openInBoxnetMenuItem;
		private readonly MenuItem createSubfolderMenuItem;
		private readonly MenuItem shareMenuItem;
		private readonly MenuItem unshareMenuItem;
		private readonly MenuItem renameMenuItem;
		private readonly MenuItem cutMenuItem;
		private readonly MenuItem pasteMenuItem;
		private readonly MenuItem deleteMenuItem;
		private readonly MenuItem refreshListMenuItem;
		private readonly MenuItem crawlerForceCrawlMenuItem;
		private readonly MenuItem menuItem16;
		private readonly MenuItem menuItem18;
		private readonly MenuItem menuItem26;
		private readonly MenuItem menuItem27;
		/// <summary>
		/// The order here is the order shown in the menu. The popup handler and Dispose both walk
		/// this array, so an item left out of it would never be hidden or removed.
		/// </summary>
		private readonly MenuItem[] subMenuItems;

		private readonly View view;
		private readonly Model model;
		private readonly EnhancedTreeView folderView;
		private readonly AuthenticationController authenticationController;
		private readonly Crawler crawler;
		private readonly CutCopyPasteController ccpController;

		public BoxnetFolderContextMenuController(View view, Model model, EnhancedTreeView folderView, AuthenticationController authenticationController, Crawler crawler, CutCopyPasteController ccpController)
		{
      this.view = view;
      this.model = model;
      this.folderView = folderView;
      this.authenticationController = authenticationController;
      this.crawler = crawler;
      this.ccpController = ccpController;

      // Opens the folder's direct link with the system's default handler; any exception from
      // building or launching the link is only logged and never shown to the user.
      this.openInBoxnetMenuItem = new MenuItem("Open &Shared Folder", new EventHandler((e, s) => {
        var folder = this.folderView.SelectedNode.Tag as BoxnetFolder;
        try {
          System.Diagnostics.Process.Start(BoxnetApi.GetFolderDirectLink(folder.Id));
        } catch (Exception ex) {
          log.Error("Failed to open web site.", ex);
        }
      }));

      // Marks this as the menu's default item, which Windows Forms draws in bold.
      this.openInBoxnetMenuItem.DefaultItem = true;
      this.createSubfolderMenuItem = new MenuItem("Create New &Subfolder...", new EventHandler((e, s) => {
        var folder = this.folderView.SelectedNode.Tag as BoxnetFolder;

        // Starts empty so the input box opens blank; the ref argument receives the typed text.
        var folderName = string.Empty;
        if (InputBox.Show(this.view.Sidebar, "Type folder name.", "New folder", ref folderName) == DialogResult.OK) {
          // The duplicate check ignores case and looks only at the locally known SubFolders, so
          // "Docs" is rejected when "docs" is already listed.
          foreach (var subFolder in folder.SubFolders) {
            if (subFolder.Name.Equals(folderName, StringComparison.OrdinalIgnoreCase)) {
              MessageBox.Show(this.view.Sidebar, string.Format("A folder named \"{0}\" already exists.", folderName), "Name Already Taken", MessageBoxButtons.OK, MessageBoxIcon.Error);
              return;
            }
          }

          var form = new CreatingFolderDialog(folder, folderName, this.crawler);
          try {
            // A null result means creation failed and triggers the error box; an exception is only
            // logged.
            var createdFolder = form.ShowDialogAndCreateFolder(this.view.Sidebar);
            if (createdFolder != null) {
              // Links the new folder object to its parent locally, so its Parent reference matches
              // the tree it belongs to.
              createdFolder.Parent = folder;

              // Searches depth-first from the root node; if the new folder is not in the tree yet,
              // the selection stays as it was.
              var newNode = this.GetFolderTreeNode(this.folderView.Nodes[0], createdFolder.Id);
              if (newNode != null) {
                this.folderView.SelectedNode = newNode;
              }
            } else {
              MessageBox.Show(this.view.Sidebar, "Creating a new folder has failed.", "Operation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
					} catch (Exception ex) {
						log.Error("Creating a new folder has failed.", ex);
					} finally {
						// The dialog is closed on every path, including after an exception; a
						// failure while closing is logged and otherwise ignored.
						try {
							form.Close();
						} catch(Exception ex) {
							log.Error("Failed to close a form.", ex);
						}
					
					}
				}
      }));

      this.shareMenuItem = new MenuItem("Create &Link to Share...", this.OnClickShareMenuItem);
      this.unshareMenuItem = new MenuItem("&Unshare...", this.OnClickUnshareMenuItem);
      this.renameMenuItem = new MenuItem("Re&name...", (sender, e) => {
        var folder = this.folderView.SelectedNode.Tag as BoxnetFolder;

        // Prefills the input box with the current name; after OK, this variable holds the new
        // name.
        var oldFolderName = folder.Name;

        try {
          // Continues only on OK with a changed name. The comparison is case-sensitive, so
          // renaming "docs" to "Docs" still goes ahead.
          if (InputBox.Show(this.view.Sidebar, "Type new folder name.", "New folder", ref oldFolderName) == DialogResult.OK && oldFolderName != folder.Name) {
            
            var form = new RenamingFolderDialog(folder, oldFolderName, this.crawler);
            try {
              var transferredFolder = form.ShowDialogAndRenameFolder(this.view.Sidebar);
              // A null result is the dialog's way of reporting that the rename failed.
              if (transferredFolder == null) {
                MessageBox.Show(this.view.Sidebar, string.Format("Renaming the folder, \"{0}\", has failed.", folder.Name), "Operation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
              }
            } catch (Exception ex1) {
              log.Error("Failed to rename folder.", ex1);
            } finally {
              try {
                form.Close();
              } catch (Exception ex) {
                log.Error("Failed to dispose progress forms for renaming.", ex);
              }

            }
          }          
        } catch(Exception ex) {
          log.Error("Failed to rename folder to " + oldFolderName, ex);
        }
      });

      this.deleteMenuItem = new MenuItem("&Delete...", (sender, e) => {
        var folder = this.folderView.SelectedNode.Tag as BoxnetFolder;
        if (MessageBox.Show(this.view.Sidebar, "Do you really want to delete your folder?", "Confirmation", MessageBoxButtons.OKCancel) == DialogResult.OK) {
          IList<string> deletedIds = new List<string>();

          var authCode = this.authenticationController.AuthToken.Token;
          // The dialog takes a list of ids as strings; here the list holds this single folder's
          // id.
          var form = new DeletingItemDialog(authCode, new List<string>(new string[] { folder.Id.ToString() }), Target.Folder, this.crawler);
          try {
            deletedIds = form.ShowDialogAndDeleteItem(this.view.Sidebar);
          } catch (Exception ex) {
            log.Error("Fail to show progress form for deleting folders.", ex);
            return;
          } finally {
            try {
              form.Close();
            } catch (Exception ex) {
              log.Error("Fail to dispose progress form for deleting folders.", ex);
            }
          }

          // Success means exactly one deleted id came back, because exactly one folder was
          // requested.
          if (deletedIds.Count != 1) {
            MessageBox.Show(this.view.Sidebar, string.Format("The folder \"{0}\" cannot be deleted.", folder.Name), "Operation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
        }
      });

      this.refreshListMenuItem = new MenuItem("&Refresh List", this.OnClickRefreshListMenuItem);

      this.crawlerForceCrawlMenuItem = new MenuItem("&Retry Refresh", (e, s) => {
        this.crawler.ForceCrawl();
      });

      this.cutMenuItem = new MenuItem("Cu&t Folder", OnClickCutFolderMenuItem);
      // Pending folders take priority over pending files. Only the first cut folder is moved, and
      // always as a Cut.
      this.pasteMenuItem = new MenuItem("&Paste into Folder", (e, s) => {
        if (this.ccpController.Folders.Count > 0) {
          var folderToCut = this.ccpController.Folders[0];
          var folderDestination = (BoxnetFolder)this.folderView.SelectedNode.Tag;
          var form = new MoveCopyFolderWaitDialog(folderToCut, folderDestination, this.crawler, CutCopyType.Cut);
          var successfulTransferredIds = form.ShowDialogAndCopyOrMoveFolders(this.view.Sidebar);

          // An empty result means nothing moved; the message tells the user the cut is being
          // reset.
          if (successfulTransferredIds.Count < 1) {
            MessageBox.Show(this.view.Sidebar, string.Format("Cannot paste folder, \"{0}\". The folder may already exist in the destination folder.\n'{0}' will be reset to cut.", this.ccpController.Folders[0].Name), "Notification", MessageBoxButtons.OK, MessageBoxIcon.Error);
          }
            
          // The cut state is cleared whether or not the move worked, so a second paste cannot
          // repeat it.
          this.ccpController.SetCutFolders(new List<BoxnetFolder>());
        } else if (this.ccpController.Files.Count > 0) {
          var folderDestination = (BoxnetFolder)this.folderView.SelectedNode.Tag;
          var items = this.ccpController.Files;
          if (items.Count > 0) {
            // Files use the controller's own operation type, so they may be copied or moved.
            var form = new MoveCopyFilesWaitDialog(items, folderDestination, this.crawler, this.ccpController.OperationType);
            var successfulTransferredIds = form.ShowDialogAndCopyOrMoveFiles(this.view.Sidebar);

            // Any shortfall is reported by listing the names of items missing from the returned
            // ids; for example, 3 items with 2 ids returned lists 1 name.
            if (successfulTransferredIds.Count != items.Count) {
              var message = "Cannot transfer some files.\n" + Environment.NewLine + Helper.GetMisssingItemNames(items, successfulTransferredIds);
              MessageBox.Show(this.view.Sidebar, message, "Notification", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
          }
          
          this.ccpController.SetCutFiles(new List<Teldera.Entities.Item>());
        }
      });

      // A caption of "-" makes these four items menu separators.
      this.menuItem16 = new MenuItem("-");
      this.menuItem26 = new MenuItem("-");
      this.menuItem27 = new MenuItem("-");
      this.menuItem18 = new MenuItem("-");

      this.subMenuItems = new MenuItem[] {
				this.openInBoxnetMenuItem,
        this.createSubfolderMenuItem,
        this.menuItem16, 
        this.shareMenuItem,
        this.unshareMenuItem,
        this.menuItem26,
        this.cutMenuItem,
        this.pasteMenuItem,
        this.menuItem27,
        this.renameMenuItem,
        this.deleteMenuItem,
        this.menuItem18,
        this.refreshListMenuItem,
        this.crawlerForceCrawlMenuItem};

      // Appends to the sidebar's existing context menu rather than replacing it, so the sidebar's
      // other items remain.
      this.view.Sidebar.ContextMenu.MenuItems.AddRange(this.subMenuItems);

      this.view.Sidebar.ContextMenu.Popup += new EventHandler(this.view_Sidebar_ContextMenu_Popup);
    }

		public void Dispose()
		{
			this.view.Sidebar.ContextMenu.Popup -= new EventHandler(this.view_Sidebar_ContextMenu_Popup);
			foreach (var m in subMenuItems) {
				this.view.Sidebar.ContextMenu.MenuItems.Remove(m);
				m.Dispose();
			}
		}

		private void view_Sidebar_ContextMenu_Popup(object sender, EventArgs e)
		{
			// Hiding everything first keeps these folder commands out of the menu when it opens
			// elsewhere in the sidebar.
			foreach (var item in subMenuItems) {
				item.Visible = false;
			}

			if (SidebarForm.ContainsMousePosition(this.folderView) && this.folderView.Visible &&
					this.folderView.Nodes.Count > 0 && this.folderView.SelectedNode != null)
			{
				foreach (var item in subMenuItems) {
					// On the root node (Nodes[0]) every item starts hidden; the last line of this
					// block shows the open, create, separator, refresh and retry items again for
					// any selection.
					item.Visible = this.folderView.SelectedNode != this.folderView.Nodes[0];
				}

				// Paste stays hidden unless one of the checks below finds a valid destination.
				this.pasteMenuItem.Visible = false;

				var destinationFolder = (BoxnetFolder)this.folderView.SelectedNode.Tag;
								
				if (this.ccpController.Folders.Count > 0) {
					var sourceFolder = this.ccpController.Folders[0];
					
					// Destination folder is different from the source folder
					if (sourceFolder.Id != destinationFolder.Id && !this.crawler.IsChildFolder(sourceFolder, destinationFolder) 
						&& sourceFolder.Parent != null && sourceFolder.Parent.Id != destinationFolder.Id) 
					{
						this.pasteMenuItem.Visible = true;
					}
				} else if (this.ccpController.Files.Count > 0) {
					// One file from a different folder is enough to show paste; for example, if
					// all 3 cut files already sit in the destination, paste stays hidden.
					foreach (var item in this.ccpController.Files) {
						if (Helper.GetParentFolderId(item) != destinationFolder.Id) {
							this.pasteMenuItem.Visible = true;
							break;
						}
					}
				}
												
        this.renameMenuItem.Enabled = destinationFolder.HasPermission(BoxnetFolderPermission.Rename);
        // Cut is tied to the Delete permission, since cutting removes the folder from its current
        // place.
        this.deleteMenuItem.Enabled = this.cutMenuItem.Enabled = destinationFolder.HasPermission(BoxnetFolderPermission.Delete);

			  this.openInBoxnetMenuItem.Visible = this.createSubfolderMenuItem.Visible = this.menuItem16.Visible = this.refreshListMenuItem.Visible = this.crawlerForceCrawlMenuItem.Visible = true;
			}
		}

		private void OnClickShareMenuItem(object sender, EventArgs e)
		{
			BoxnetFolder folder = this.folderView.SelectedNode.Tag as BoxnetFolder;
			try {
				string sharedToken = null;

				// An existing share link is reused when its token can be parsed; otherwise the API
				// creates a new share and returns its token.
				if (folder.Shared) {
					sharedToken = Helper.ParseSharedToken(folder.SharedLink);
				} 
				if (string.IsNullOrEmpty(sharedToken)) {
					sharedToken = BoxnetApi.Share(this.authenticationController.AuthToken.Token, Target.Folder, folder.Id);
				}

				// The form is given a full link that the API builds from the token.
				var form = new LinkShareForm {
										Text = "Share link",
										Link = BoxnetApi.GetSharedLink(sharedToken),
										LinkDescription = "The page below is shared.",
										MailSubject = string.Format("Sharing a folder: {0}", folder.Name),
				};
      
				form.ShowDialog(this.view.Sidebar);
			} catch (BoxnetApiException be) {
				log.Error("Failed to share a folder.", be);
				Helper.ShowShareErrorMessage(this.view.Sidebar, this.model);
			}
		}

		private void OnClickUnshareMenuItem(object sender, EventArgs e)
		{
			try {
				var folder = this.folderView.SelectedNode.Tag as BoxnetFolder;
        // Unsharing runs at once against the API; only API failures are reported to the user.
        BoxnetApi.Unshare(this.authenticationController.AuthToken.Token, Target.Folder, folder.Id);
			} catch (BoxnetApiException be) {
				log.Error("Failed to unshare a folder.", be);
				MessageBox.Show(this.view.Sidebar, "The folder was not unshared.", "Operation Failed");
			}
		}

		private void OnClickRefreshListMenuItem(object sender, EventArgs e)
		{
			// Every exception from the refresh is swallowed without logging or a message.
			try {
				var folder = this.folderView.SelectedNode.Tag as BoxnetFolder;
				this.crawler.RefreshFolder(folder.Id);
			} catch {
				
			}
		}

    private void OnClickCutFolderMenuItem(object sender, EventArgs e)
    {
      // Despite its name, this variable holds the folder being cut. Folders whose Id is 0 are not
      // cut, and any earlier cut selection is replaced by a one-item list.
      var destinationFolder = this.folderView.SelectedNode.Tag as BoxnetFolder;
      if (destinationFolder != null && destinationFolder.Id != 0) {
        ccpController.SetCutFolders(new List<BoxnetFolder>(new BoxnetFolder[] { destinationFolder }));
      }
    }

		/// <summary>
		/// A pre-order depth-first search that returns the first node whose folder Id matches, or
		/// null when none does. Each visited node's Tag is read as a BoxnetFolder.
		/// </summary>
		private TreeNode GetFolderTreeNode(TreeNode node, long folderId)
		{
			if ((node.Tag as BoxnetFolder).Id == folderId) {
				return node;
			}

			foreach (TreeNode childNode in node.Nodes) {
				var n = GetFolderTreeNode(childNode, folderId);
				if (n != null) {
					return n;
				}				
			}

			return null;
		}
	}
}
