/*
 * Fills a WinForms tree from the crawler's folder manager: under the root come each site's
 * subsites, its document libraries and their folders. Init must run once before use: it fetches
 * the page and items-tab controllers, registers the page, creates the drag and drop and menu
 * controllers, subscribes to tree, page and crawler events and builds the first tree. Dispose
 * reverses those steps. Structure changes rebuild the tree on the control's thread, and crawl
 * start and end update the loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.Properties;
using Teldera.Plugin.DataSource.SharePoint.UI;
using Teldera.Search;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// The SharePoint page of the sidebar: a tree of the crawled sites, libraries and folders
	/// (root node without tag, then one node per entity, tagged with it). Selecting a library or
	/// folder lists its files; the folder/file menus and drag and drop are joined here.
	/// </summary>
	public class FolderViewController : BaseController
	{
		public const string NAME = "SharePoint.FolderViewController";
		public const string PAGE_KEY = "SharePoint.FolderViewController";

		/// <summary>
		/// Matches every item from this source; libraries and folders add a path filter to it.
		/// </summary>
		private static readonly ISearchQuery allFilesQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE);

		private readonly DataStoreManager dataStoreManager;
		private readonly Crawler crawler;
		private readonly ConfigurationController configurationController;
		private readonly UploadController uploadController;
		private readonly SharePointPageView pageView = new SharePointPageView { Dock = DockStyle.Fill };
		private readonly Page page;
		private PageController pageController;
		private ItemsTabController itemsTabController;
		private DragDropController dragDropController;
		private FolderContextMenuController folderContextMenuController;
		private FileContextMenuController fileContextMenuController;

		public FolderViewController(DataStoreManager dataStoreManager, Crawler crawler, ConfigurationController configurationController, UploadController uploadController)
			: base(NAME)
		{
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
			ArgumentValidator.ValidateNotNull(crawler, "crawler");
			ArgumentValidator.ValidateNotNull(configurationController, "configurationController");
			ArgumentValidator.ValidateNotNull(uploadController, "uploadController");
			this.dataStoreManager = dataStoreManager;
			this.crawler = crawler;
			this.configurationController = configurationController;
			this.uploadController = uploadController;
			this.page = new Page { Key = PAGE_KEY, Caption = Crawler.ITEM_SOURCE, Description = Resources.PageDescription, Image = Resources.Logo.ToBitmap(), ContentControl = pageView };
		}

		public EnhancedTreeView FolderView
		{
			get { return pageView.FolderTreeView; }
		}

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(model, view, controllers);
			// The casts need both controllers in the map under these names, or Init throws.
			pageController = (PageController)controllers[PageController.NAME];
			itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];
			pageController.AddPage(page);

			// Created here rather than in the constructor because they need the model, view and
			// controllers Init receives.
			dragDropController = new DragDropController(uploadController, this, configurationController);
			dragDropController.Init(model, view, controllers);
			folderContextMenuController = new FolderContextMenuController(view, model, configurationController, FolderView, crawler);
			fileContextMenuController = new FileContextMenuController(view, model, configurationController, dataStoreManager, itemsTabController, crawler);

			FolderView.AfterSelect += OnAfterSelect;
			pageController.HomePage.PageClicked += OnHomePageClicked;
			pageController.ActivePageChanged += OnActivePageChanged;
			crawler.FolderManager.FolderStructureChanged += OnFolderStructureChanged;
			crawler.CrawlStarted += OnCrawlStateChanged;
			crawler.CrawlCompleted += OnCrawlStateChanged;
			// First build; later ones come from FolderStructureChanged.
			BuildTree();
		}

		public override void Dispose()
		{
			// The Disposed check stops a second call from unsubscribing and removing the page
			// again, while base.Dispose still runs.
			if (!Disposed)
			{
				crawler.FolderManager.FolderStructureChanged -= OnFolderStructureChanged;
				crawler.CrawlStarted -= OnCrawlStateChanged;
				crawler.CrawlCompleted -= OnCrawlStateChanged;
				FolderView.AfterSelect -= OnAfterSelect;
				pageController.HomePage.PageClicked -= OnHomePageClicked;
				pageController.ActivePageChanged -= OnActivePageChanged;
				dragDropController.Dispose();
				folderContextMenuController.Dispose();
				fileContextMenuController.Dispose();
				pageController.RemovePage(PAGE_KEY);
			}
			base.Dispose();
		}

		/// <summary>Rebuilds the tree from the folder manager, keeping the selected entity's path selected.</summary>
		private void BuildTree()
		{
			// Read before Clear, since clearing removes the selected node.
			SharePointEntity selected = FolderView.SelectedNode == null ? null : FolderView.SelectedNode.Tag as SharePointEntity;
			FolderView.BeginUpdate();
			FolderView.Nodes.Clear();
			TreeNode root = FolderView.Nodes.Add(Crawler.ITEM_SOURCE);
			foreach (SharePointSite site in crawler.FolderManager.AllSites)
				AddSiteNode(root.Nodes, site);
			root.Expand();
			// Reselects the node with the same entity type and path, ignoring case; if that entity
			// is gone or nothing was selected, the root.
			FolderView.SelectedNode = Find(root, selected) ?? root;
			FolderView.EndUpdate();
			// A finished build always hides the loading indicator.
			pageView.LoadingIndicator.Visible = false;
		}

		private static void AddSiteNode(TreeNodeCollection nodes, SharePointSite site)
		{
			TreeNode node = AddNode(nodes, site.Name, site);
			foreach (SharePointSite child in site.Sites)
			{
				if (child != null)
					AddSiteNode(node.Nodes, child);
			}
			// A site with no library list gets only its subsite nodes.
			if (site.DocumentLibraries == null)
				return;
			foreach (SharePointDocumentLibrary library in site.DocumentLibraries)
				AddFolderNodes(AddNode(node.Nodes, library.Name, library).Nodes, library.Folders);
		}

		private static void AddFolderNodes(TreeNodeCollection nodes, IList<SharePointFolder> folders)
		{
			foreach (SharePointFolder folder in folders)
				AddFolderNodes(AddNode(nodes, folder.Name, folder).Nodes, folder.ChildFolders);
		}

		private static TreeNode AddNode(TreeNodeCollection nodes, string text, SharePointEntity entity)
		{
			TreeNode node = nodes.Add(text);
			node.Tag = entity;
			return node;
		}

		/// <summary>
		/// Depth-first search for the first node whose tag has the same runtime type and the same
		/// Path ignoring case, so a library and a folder with one path stay apart; a null entity
		/// finds nothing.
		/// </summary>
		private static TreeNode Find(TreeNode node, SharePointEntity entity)
		{
			if (entity == null)
				return null;
			SharePointEntity tag = node.Tag as SharePointEntity;
			if (tag != null && tag.GetType() == entity.GetType() && string.Equals(tag.Path, entity.Path, StringComparison.OrdinalIgnoreCase))
				return node;
			foreach (TreeNode child in node.Nodes)
			{
				TreeNode found = Find(child, entity);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>While the SharePoint page is active, lists the files of the selected library or folder (all SharePoint files for the other nodes).</summary>
		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			// Selections made while another page is active are ignored; OnActivePageChanged
			// replays the selection later.
			if (pageController.ActivePageKey != PAGE_KEY)
				return;
			SharePointEntity entity = e.Node.Tag as SharePointEntity;
			ISearchQuery query = allFilesQuery;
			// Libraries and folders narrow the list to items whose Path equals theirs; the root
			// and site nodes list every item from this source.
			if (entity is SharePointDocumentLibrary || entity is SharePointFolder)
				query = new CompositeSearchQuery(CompositionType.And, allFilesQuery, new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Equal, entity.Path));
			itemsTabController.ShowItems(query, e.Node.Text, page.Image, allFilesQuery, Crawler.ITEM_SOURCE, true);
		}

		private void OnActivePageChanged(object sender, ActivePageChangedEventArgs e)
		{
			// Replays the selection on any page switch; OnAfterSelect returns early unless this
			// page is now active.
			if (FolderView.SelectedNode != null)
				OnAfterSelect(sender, new TreeViewEventArgs(FolderView.SelectedNode));
		}

		private void OnHomePageClicked(object sender, PageClickedEventArgs e)
		{
			if (e.PageKey == PAGE_KEY)
				pageController.ActivePageKey = PAGE_KEY;
		}

		private void OnFolderStructureChanged(object sender, EventArgs e)
		{
			// Marshals the rebuild to the control's thread when called from another thread,
			// otherwise rebuilds at once.
			if (pageView.InvokeRequired)
				pageView.BeginInvoke(new MethodInvoker(BuildTree));
			else
				BuildTree();
		}

		private void OnCrawlStateChanged(object sender, EventArgs e)
		{
			MethodInvoker update = delegate
			{
				// Visible only while the root has no children and a site is configured. Example:
				// one site configured and an empty root gives true; once BuildTree adds a site
				// node, false.
				pageView.LoadingIndicator.Visible = FolderView.Nodes.Count > 0 && FolderView.Nodes[0].Nodes.Count == 0 && configurationController.SitesConfiguration.Sites.Count > 0;
			};
			// BeginInvoke needs a window handle, so before the handle exists the update is
			// skipped.
			if (pageView.IsHandleCreated)
				pageView.BeginInvoke(update);
		}
	}
}
