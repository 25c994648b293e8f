/*
 * Handles drag and drop for the SharePoint sidebar. Files, Outlook attachments or Outlook emails
 * dropped on the folder tree or the file items view are checked against the target node and, on
 * drop, queued for upload to a document library or folder. Items dragged out of the tree or the
 * items list become text or file-content data objects. Init looks up the items tab and page
 * controllers and subscribes every handler, and Dispose removes them. StartUpload stores the
 * target and data in fields and starts a short timer, so UploadController runs after the drop
 * event has returned. Hovering over the items tab on the home page starts a one-second timer that
 * switches to that tab.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.SharePoint.Properties;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls.Custom;
using Teldera.UI.DragDrop;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.Utility;
using Teldera.Utility.UI;

#endregion Using Directives

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// Controller for drag/drop operations
	/// </summary>
	public class DragDropController : BaseController
	{
		#region Constants and Fields

		/// <summary>
		/// Controller name
		/// </summary>
		public const string NAME = "SharePoint.DragDropController";

		/// <summary>
		/// These injected collaborators are checked for null in the constructor and live as long as
		/// this controller.
		/// </summary>
		private readonly UploadController uploadController;
		private readonly FolderViewController folderViewController;
		private readonly ConfigurationController configurationController;

		/// <summary>
		/// These are null until Init resolves them from the controller dictionary, so Init must run
		/// before any handler fires and before Dispose.
		/// </summary>
		private ItemsTabController itemsTabController;
		private PageController pageController;

		/// <summary>
		/// These hand a pending upload from StartUpload to UploadTimer_Tick; a second drop before
		/// the tick overwrites the first drop's target and data.
		/// </summary>
		SharePointEntity targetFolder = null;
		IDataObject dataObject = null;

		/// <summary>
		/// Its Tag serves as the flag for a running hover countdown: non-null while the home page
		/// is waiting to switch to the items tab.
		/// </summary>
		private readonly System.Windows.Forms.Timer switchPageTimer = new System.Windows.Forms.Timer()
		{
			Interval = 1000
		};

		/// <summary>
		/// This gives a one-tick delay so the upload starts outside the drag-drop event.
		/// </summary>
		private readonly System.Windows.Forms.Timer uploadTimer = new System.Windows.Forms.Timer()
		{
			Interval = 10
		};

		#endregion Constants and Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Teldera.Plugin.DataSource.SharePoint.DragDropController class.
		/// </summary>
		public DragDropController(UploadController uploadController, FolderViewController folderViewController, ConfigurationController configurationController)
			: base(NAME)
		{
			ArgumentValidator.ValidateNotNull(uploadController, "uploadController");
			ArgumentValidator.ValidateNotNull(folderViewController, "folderViewController");
			ArgumentValidator.ValidateNotNull(configurationController, "configurationController");

			this.uploadController = uploadController;
			this.folderViewController = folderViewController;
			this.configurationController = configurationController;
		}

		#endregion Constructors

		#region BaseController implementation

		/// <summary>
		/// The page and items controllers must already be in the dictionary under their NAME keys,
		/// or the lookup throws.
		/// </summary>
		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			// Base
			base.Init(model, view, controllers);

			// Controllers
			itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];
			pageController = (PageController)controllers[PageController.NAME];

			// Register

			// Folder View
			this.folderViewController.FolderView.DragEnter += FolderView_DragEnter;
			this.folderViewController.FolderView.DragOver += FolderView_DragOver;
			this.folderViewController.FolderView.DragDrop += FolderView_DragDrop;
			this.folderViewController.FolderView.DragLeave += FolderView_DragLeave;
			this.folderViewController.FolderView.DragStart += FolderView_DragStart;

			// My Content
			this.itemsTabController.FileItemsView.DragEnter += FileItemsView_DragEnter;
			this.itemsTabController.FileItemsView.DragOver += FileItemsView_DragOver;
			this.itemsTabController.FileItemsView.DragDrop += FileItemsView_DragDrop;
			this.itemsTabController.FileItemsView.DragLeave += FileItemsView_DragLeave;
			this.itemsTabController.FileItemsView.DragStart += FileItemsView_DragStart;
			this.itemsTabController.FileItemsView.LinkDragStart += FileItemsView_LinkDragStart;

			// Home page
			this.pageController.HomePage.PageDragOver += HomePage_PageDragOver;
			this.pageController.HomePage.PageDragDrop += HomePage_PageDragDrop;

			// The timers get their Tick handlers once here, alongside the view events.
			this.switchPageTimer.Tick += SwitchPageTimer_Tick;
			this.uploadTimer.Tick += UploadTimer_Tick;
		}

		public override void Dispose()
		{
			// The Disposed guard keeps a second Dispose from unsubscribing twice; base.Dispose
			// still runs either way.
			if (!this.Disposed)
			{
				// Unregister

				// Folder View
				this.folderViewController.FolderView.DragEnter -= FolderView_DragEnter;
				this.folderViewController.FolderView.DragOver -= FolderView_DragOver;
				this.folderViewController.FolderView.DragDrop -= FolderView_DragDrop;
				this.folderViewController.FolderView.DragLeave -= FolderView_DragLeave;
				this.folderViewController.FolderView.DragStart -= FolderView_DragStart;

				// My Content
				this.itemsTabController.FileItemsView.DragEnter -= FileItemsView_DragEnter;
				this.itemsTabController.FileItemsView.DragOver -= FileItemsView_DragOver;
				this.itemsTabController.FileItemsView.DragDrop -= FileItemsView_DragDrop;
				this.itemsTabController.FileItemsView.DragLeave -= FileItemsView_DragLeave;
				this.itemsTabController.FileItemsView.DragStart -= FileItemsView_DragStart;
				this.itemsTabController.FileItemsView.LinkDragStart -= FileItemsView_LinkDragStart;

				// Home page
				this.pageController.HomePage.PageDragOver -= HomePage_PageDragOver;
				this.pageController.HomePage.PageDragDrop -= HomePage_PageDragDrop;

				// Handle timer
				this.uploadTimer.Stop();
				this.uploadTimer.Tick -= UploadTimer_Tick;
			}

			// Base
			base.Dispose();
		}

		#endregion BaseController implementation

		#region Private Methods

		/// <summary>
		/// Converts the screen coordinates in the event to tree-client coordinates and passes the
		/// tree node under the cursor (null over empty space) as the target.
		/// </summary>
		private void UpdateDragDropEffect(DragEventArgs e, bool drop)
		{
			this.UpdateDragDropEffect(folderViewController.FolderView, e, drop, folderViewController.FolderView.GetNodeAt(folderViewController.FolderView.PointToClient(new Point(e.X, e.Y))));
		}

		/// <summary>
		/// Works out the drop effect and feedback text and always forwards them to
		/// DropTargetHelper.DragEnter. Copy is chosen only when the data is a supported format and
		/// the node tags a document library or folder. For example, a file dragged over a folder
		/// node named "Reports" shows the relate message with "Reports" as subtext. Anything else
		/// keeps None with an unsupported-format or unsupported-target message.
		/// </summary>
		private void UpdateDragDropEffect(Control e, DragEventArgs args, bool drop, TreeNode treeNode)
		{
			string message = string.Empty;
			string subMessage = string.Empty;
			DragDropEffects effect = DragDropEffects.None;

			if (DragDropHelper.IsFileDrop(args.Data) ||
				DragDropHelper.IsOutlookAttachmentDrop(args.Data) ||
				DragDropHelper.IsOutlookEmailDrop(args.Data))
			{
				// A missing node, or a tag that is not a SharePointEntity, falls through to the
				// unsupported-target message.
				SharePointEntity entity = treeNode == null ? null : treeNode.Tag as SharePointEntity;
				if (entity != null)
				{
					if (entity is SharePointDocumentLibrary || entity is SharePointFolder)
					{
						effect = DragDropEffects.Copy;
						message = Resources.RelateToItemOperation;
						subMessage = treeNode.Text;
						// Only the DragDrop handlers pass true, so DragEnter and DragOver never
						// start an upload.
						if (drop)
						{
							StartUpload(args.Data, entity);
						}
					}
					else
					{
						// Unsupported SitePage / other element
						message = Resources.UnsupportedDragDropTarget;
					}
				}
				else
				{
					// No target folder
					message = Resources.UnsupportedDragDropTarget;
				}
			}
			else
			{
				// No matching format
				message = Resources.UnsupportedDragDropFormat;
			}

			// The effect is assigned first because DragEnter below reads it back from args.
			args.Effect = effect;
			DropTargetHelper.DragEnter(e, args.Data, new Point(args.X, args.Y), args.Effect, message, subMessage);
		}

		/// <summary>
		/// Brings the sidebar to the front, then defers the real upload to the timer instead of
		/// running it inside the drop handler.
		/// </summary>
		private void StartUpload(IDataObject dataObject, SharePointEntity targetEntity)
		{
			// Activate main window
			base.View.Sidebar.Activate();

			// Handle timer
			this.targetFolder = targetEntity;
			this.dataObject = dataObject;
			this.uploadTimer.Start();
		}

		#endregion Private Methods

		#region Event Handlers

		private void FolderView_DragEnter(object sender, DragEventArgs e)
		{
			UpdateDragDropEffect(e, false);
		}

		private void FolderView_DragOver(object sender, DragEventArgs e)
		{
			// The effect is updated before DragOver so the helper shows the current target's
			// result.
			UpdateDragDropEffect(e, false);

			// asking the DropTargetHelper if the current operation is allowed.
			DropTargetHelper.DragOver(new Point(e.X, e.Y), e.Effect);
		}

		private void FolderView_DragDrop(object sender, DragEventArgs e)
		{
			// Passing true may queue the upload; the helper's Drop call afterwards only finishes
			// the drop feedback.
			UpdateDragDropEffect(e, true);

			// asking DropTargetHelper to do a drop    
			DropTargetHelper.Drop(e.Data, new Point(e.X, e.Y), e.Effect);
		}

		private void FolderView_DragLeave(object sender, EventArgs e)
		{
			DropTargetHelper.DragLeave((Control)sender);
		}

		/// <summary>
		/// Uses the node under the mouse, falling back to the selected node. It offers Unicode text
		/// of the node name and the URL-path-encoded entity path, for example
		/// "Docs\r\n/sites/My%20Site/Docs" for the path "/sites/My Site/Docs".
		/// </summary>
		private void FolderView_DragStart(object sender, MouseEventArgs e)
		{
			// Get source node at mouse location
			TreeNode currNode = this.folderViewController.FolderView.GetNodeAt(e.Location) ?? this.folderViewController.FolderView.SelectedNode;
			if (currNode != null)
			{
				SharePointEntity entity = currNode.Tag as SharePointEntity;
				if (entity != null)
				{
					// Text for drag source
					string content = string.Format("{0}\r\n{1}", currNode.Text, HttpUtility.UrlPathEncode(entity.Path));

					// Create DataObject
					EnhancedDataObject enhancedDataObject = new EnhancedDataObject();

					// Register text content
					enhancedDataObject.SetData(DataFormats.UnicodeText, content);

					// Handle drag
					DragSourceHelper.DoDragDrop(folderViewController.FolderView, Resources.Logo.ToBitmap(), e.Location, DragDropEffects.Copy, new DataObject(enhancedDataObject));
				}
			}
		}

		private void FileItemsView_DragEnter(object sender, DragEventArgs e)
		{
			// The items view handlers act only while the items tab is the active page, and they
			// target the tree's selected node rather than the cursor position.
			if (pageController.ActivePageKey == ItemsTabController.FileItemsTabKey)
			{
				UpdateDragDropEffect((Control)sender, e, false, folderViewController.FolderView.SelectedNode);
			}
		}

		private void FileItemsView_DragOver(object sender, DragEventArgs e)
		{
			if (pageController.ActivePageKey == ItemsTabController.FileItemsTabKey)
			{
				UpdateDragDropEffect((Control)sender, e, false, folderViewController.FolderView.SelectedNode);

				// let the DropTargetHelper know that a drag is in effect
				DropTargetHelper.DragOver(new Point(e.X, e.Y), e.Effect);
			}
		}

		private void FileItemsView_DragDrop(object sender, DragEventArgs e)
		{
			if (pageController.ActivePageKey == ItemsTabController.FileItemsTabKey)
			{
				UpdateDragDropEffect((Control)sender, e, true, folderViewController.FolderView.SelectedNode);

				// asking DropTargetHelper to do a drop
				DropTargetHelper.Drop(e.Data, new Point(e.X, e.Y), e.Effect);
			}
		}

		private void FileItemsView_DragLeave(object sender, EventArgs e)
		{
			if (pageController.ActivePageKey == ItemsTabController.FileItemsTabKey)
			{
				DropTargetHelper.DragLeave((Control)sender);
			}
		}

		/// <summary>
		/// Every selected item must come from Crawler.ITEM_SOURCE; the first item from any other
		/// source cancels the drag and leaves e unchanged. Each accepted item becomes a
		/// WebFileContent whose WebClient comes from the configuration of the item's root site.
		/// </summary>
		private void FileItemsView_DragStart(object sender, DragStartEventArgs e)
		{
			int selectedCount = itemsTabController.FileItemsView.SelectedItems.Count;
			if (selectedCount > 0)
			{
				bool canDrag = true;
				IList<IFileContent> contents = new List<IFileContent>();
				foreach (FileViewItem item in itemsTabController.FileItemsView.SelectedItems)
				{
					if (item.DataStoreItem.Source != Crawler.ITEM_SOURCE)
					{
						canDrag = false;
						break;
					}
					else
					{
						contents.Add(new WebFileContent(item.DataStoreItem.Description, item.DataStoreItem.Date, item.DataStoreItem.GetUri(), (WebClient)configurationController.GetSiteConfiguration(item.DataStoreItem.GetRootSiteUrl()).CreateWebClient()));
					}
				}

				// With no data object set, no drag takes place.
				if (canDrag)
				{
					EnhancedDataObject dataObject = new EnhancedDataObject();
					dataObject.SetData(contents);
					e.DataObject = dataObject;
					e.AllowedEffects = DragDropEffects.Copy;
				}
			}
		}

		/// <summary>
		/// Builds plain text with the same source rule as FileItemsView_DragStart. The text starts
		/// with a newline and, for each item, holds its description, a newline, its encoded Id and
		/// a blank line. Two items A and B give "\nA\nidA\n\nB\nidB\n\n".
		/// </summary>
		private void FileItemsView_LinkDragStart(object sender, DragStartEventArgs e)
		{
			int selectedCount = itemsTabController.FileItemsView.SelectedItems.Count;
			if (selectedCount > 0)
			{
				bool canDrag = true;
				StringBuilder content = new StringBuilder(Environment.NewLine);
				foreach (FileViewItem item in itemsTabController.FileItemsView.SelectedItems)
				{
					if (item.DataStoreItem.Source != Crawler.ITEM_SOURCE)
					{
						canDrag = false;
						break;
					}
					else
					{
						content.Append(item.DataStoreItem.Description);
						content.Append(Environment.NewLine);
						content.Append(HttpUtility.UrlPathEncode(item.DataStoreItem.Id));
						content.Append(Environment.NewLine);
						content.Append(Environment.NewLine);
					}
				}

				if (canDrag)
				{
					EnhancedDataObject dataObject = new EnhancedDataObject();
					dataObject.SetData(DataFormats.UnicodeText, content.ToString());
					e.DataObject = dataObject;
					e.AllowedEffects = DragDropEffects.Copy;
				}
			}
		}

		/// <summary>
		/// A drop on the items tab button of the home page uploads nothing and only shows the
		/// unsupported-target message.
		/// </summary>
		private void HomePage_PageDragDrop(object sender, PageDragDropEventArgs e)
		{
			if (e.PageKey == ItemsTabController.FileItemsTabKey)
			{
				MessageBox.Show(base.View.Sidebar, Resources.UnsupportedDragDropTarget, Resources.UploadCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Over the items tab, the effect is Copy only if at least one site is configured; with
		/// zero sites, the effect stays as set by the caller and a not-configured message is shown.
		/// Hovering over any other page key cancels a pending tab switch.
		/// </summary>
		private void HomePage_PageDragOver(object sender, PageDragOverEventArgs e)
		{
			if (e.PageKey == ItemsTabController.FileItemsTabKey)
			{
				string message, submessage;
				if (configurationController.SitesConfiguration.Sites.Count > 0)
				{
					e.DragEventArgs.Effect = DragDropEffects.Copy;
					message = Resources.RelateToItemOperation;
					submessage = Crawler.ITEM_SOURCE;

					// Only the first DragOver of a hover starts the countdown; later DragOver
					// events see the non-null Tag and leave the timer running.
					if (switchPageTimer.Tag == null)
					{
						this.switchPageTimer.Tag = new object();
						this.switchPageTimer.Start();
					}
				}
				else
				{
					message = Resources.NotConfiguredDragDropTarget;
					submessage = string.Empty;
				}

				Point point = new Point(e.DragEventArgs.X, e.DragEventArgs.Y);
				DropTargetHelper.DragEnter(pageController.HomePage.ContentListView, e.DragEventArgs.Data, point, e.DragEventArgs.Effect, message, submessage);
				DropTargetHelper.DragOver(point, e.DragEventArgs.Effect);
			}
			else if (this.switchPageTimer.Tag != null)
			{
				this.switchPageTimer.Tag = null;
				this.switchPageTimer.Stop();
			}
		}

		/// <summary>
		/// The Tag is not cleared here, so the switch does not re-arm until a DragOver on another
		/// page key resets it.
		/// </summary>
		private void SwitchPageTimer_Tick(object sender, EventArgs e)
		{
			// Handle timer
			this.switchPageTimer.Stop();

			// Switch to folder view
			pageController.ActivePageKey = ItemsTabController.FileItemsTabKey;
		}

		/// <summary>
		/// Stopping first makes each StartUpload produce one Upload call with the stored target and
		/// data.
		/// </summary>
		private void UploadTimer_Tick(object sender, EventArgs e)
		{
			// Handle timer
			uploadTimer.Stop();

			// Handle upload request
			uploadController.Upload(targetFolder, dataObject);
		}

		#endregion Event Handlers
	}
}
