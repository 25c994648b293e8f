using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Teldera.Search;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Utility;
using Page = Teldera.UI.Controllers.PageModule.Page;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	/// <summary>
	/// Controller of the WellView page: the tree of wells the crawler found, the jump-to-well box,
	/// the configure link, the error label and loading indicator, and files dropped on a well,
	/// which go to the upload dialog. Selecting a well shows its attachments in the items tab.
	/// Crawler events arrive on the crawl thread and are posted to the sidebar's thread.
	/// </summary>
	public class DataSourceController : BaseController
	{
		public const string NAME = "PelotonWellViewDataSourceController";
		public const string PageKey = "WellView";
		/// <summary>The licensed module; also the page caption the licensing controller guards.</summary>
		public const string PluginLicensingModuleName = "WellView";
		private const string PAGE_DESCRIPTION = "Well attachments";

		private static readonly ILog log = LogManager.GetLogger(typeof(DataSourceController));

		private static readonly ISearchQuery allAttachmentsQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE);

		private readonly ConfigurationController configurationController;
		private readonly Crawler crawler;
		private readonly UploadController uploadController;
		private readonly WellViewPageView pageView = new WellViewPageView { Dock = DockStyle.Fill };
		private readonly Page page;

		private PageController pageController;
		private ItemsTabController itemsTabController;
		private RefreshController refreshController;
		private WellViewHomePageContextMenuController homePageContextMenuController;

		public DataSourceController(ConfigurationController configurationController, Crawler crawler, UploadController uploadController)
			: base(NAME)
		{
			ArgumentValidator.ValidateNotNull(configurationController, "configurationController");
			ArgumentValidator.ValidateNotNull(crawler, "crawler");
			ArgumentValidator.ValidateNotNull(uploadController, "uploadController");

			this.configurationController = configurationController;
			this.crawler = crawler;
			this.uploadController = uploadController;
			page = new Page
			{
				Key = PageKey,
				Caption = PluginLicensingModuleName,
				Description = PAGE_DESCRIPTION,
				Image = new Bitmap(PageController.PAGE_ICON_SIZE, PageController.PAGE_ICON_SIZE),
				ContentControl = pageView
			};
		}

		public WellViewPageView PageView
		{
			get { return pageView; }
		}

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(model, view, controllers);
			pageController = (PageController)controllers[PageController.NAME];
			itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];
			refreshController = (RefreshController)controllers[RefreshController.NAME];
			LicensingController licensingController = (LicensingController)controllers[LicensingController.NAME];

			pageController.AddPage(page);
			pageController.ActivePageChanged += OnActivePageChanged;
			pageController.HomePage.PageClicked += OnHomePageClicked;
			refreshController.Refresh += OnRefresh;
			homePageContextMenuController = new WellViewHomePageContextMenuController(view, model, configurationController, pageController, licensingController);

			pageView.ConfigureLinkLabel.LinkClicked += OnConfigureLinkClicked;
			pageView.WellTreeView.AfterSelect += OnWellSelected;
			pageView.WellTreeView.DragEnter += OnWellTreeDragOver;
			pageView.WellTreeView.DragOver += OnWellTreeDragOver;
			pageView.WellTreeView.DragDrop += OnWellTreeDragDrop;
			pageView.JumpToWellTextBox.GhostIconTextBox.TextChangeCompleted += OnJumpToWell;

			crawler.CrawlStarted += OnCrawlEvent;
			crawler.CrawlCompleted += OnCrawlEvent;
			crawler.WellRepositoryChanged += OnWellRepositoryChanged;
			crawler.ConfigurationInvalidated += OnConfigurationInvalidated;
			configurationController.ConfigurationChanged += OnConfigurationChanged;

			UpdateWells();
		}

		public override void Dispose()
		{
			if (!Disposed)
			{
				crawler.CrawlStarted -= OnCrawlEvent;
				crawler.CrawlCompleted -= OnCrawlEvent;
				crawler.WellRepositoryChanged -= OnWellRepositoryChanged;
				crawler.ConfigurationInvalidated -= OnConfigurationInvalidated;
				configurationController.ConfigurationChanged -= OnConfigurationChanged;
				refreshController.Refresh -= OnRefresh;
				pageController.HomePage.PageClicked -= OnHomePageClicked;
				pageController.ActivePageChanged -= OnActivePageChanged;
				pageController.RemovePage(page.Key);
				homePageContextMenuController.Dispose();
				pageView.Dispose();
			}
			base.Dispose();
		}

		private bool IsConfigured
		{
			get { return configurationController.ConfigurationProperties != null && configurationController.ConfigurationProperties.IsValid(); }
		}

		/// <summary>Without a configuration the dialog opens first; the page opens once one is valid.</summary>
		private void OnHomePageClicked(object sender, PageClickedEventArgs e)
		{
			if (e.PageKey != PageKey)
			{
				return;
			}
			if (!IsConfigured)
			{
				configurationController.Show(View.Sidebar);
			}
			if (IsConfigured)
			{
				pageController.ActivePageKey = PageKey;
			}
		}

		private void OnConfigureLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			configurationController.Show(View.Sidebar);
		}

		private void OnActivePageChanged(object sender, ActivePageChangedEventArgs e)
		{
			if (pageController.ActivePageKey == PageKey)
			{
				ShowSelectedWellItems();
			}
		}

		private void OnRefresh(object sender, EventArgs e)
		{
			if (pageController.ActivePageKey == PageKey)
			{
				crawler.ForceCrawl();
			}
		}

		private void OnWellSelected(object sender, TreeViewEventArgs e)
		{
			ShowSelectedWellItems();
		}

		/// <summary>The root shows every WellView attachment; a well shows those filed under it.</summary>
		private void ShowSelectedWellItems()
		{
			TreeNode node = pageView.WellTreeView.SelectedNode;
			Well well = node == null ? null : node.Tag as Well;
			ISearchQuery query = well == null
				? allAttachmentsQuery
				: new CompositeSearchQuery(CompositionType.And, allAttachmentsQuery, new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Equal, well.ID));
			itemsTabController.ShowItems(query, node == null ? PAGE_DESCRIPTION : node.Text, null, allAttachmentsQuery, PAGE_DESCRIPTION, true);
		}

		private void OnJumpToWell(object sender, EventArgs e)
		{
			WellRepository wells = crawler.WellRepository;
			Well well = wells == null ? null : wells.GetWellByTagName(pageView.JumpToWellTextBox.GhostIconTextBox.TextBox.Text);
			if (well == null || pageView.WellTreeView.Nodes.Count == 0)
			{
				return;
			}
			foreach (TreeNode node in pageView.WellTreeView.Nodes[0].Nodes)
			{
				if (((Well)node.Tag).ID == well.ID)
				{
					pageView.WellTreeView.SelectedNode = node;
					node.EnsureVisible();
					break;
				}
			}
		}

		private Well GetWellAt(DragEventArgs e)
		{
			TreeNode node = pageView.WellTreeView.GetNodeAt(pageView.WellTreeView.PointToClient(new Point(e.X, e.Y)));
			return node == null ? null : node.Tag as Well;
		}

		private void OnWellTreeDragOver(object sender, DragEventArgs e)
		{
			bool upload = DragDropHelper.IsFileDrop(e.Data) || DragDropHelper.IsOutlookEmailDrop(e.Data) || DragDropHelper.IsOutlookAttachmentDrop(e.Data);
			e.Effect = upload && GetWellAt(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
		}

		/// <summary>
		/// Files, Outlook mails or mail attachments dropped on a well go to the upload dialog with
		/// that well filled in; it opens once the drop has returned.
		/// </summary>
		private void OnWellTreeDragDrop(object sender, DragEventArgs e)
		{
			Well well = GetWellAt(e);
			if (well == null)
			{
				return;
			}
			MethodInvoker upload;
			if (DragDropHelper.IsFileDrop(e.Data))
			{
				string[] files = DragDropHelper.ConvertFileDrop(e.Data);
				upload = delegate { uploadController.Upload(View.Sidebar, well.ID, files, null); };
			}
			else if (DragDropHelper.IsOutlookEmailDrop(e.Data))
			{
				upload = delegate { uploadController.Upload(View.Sidebar, well.ID, OutlookAccessorHelper.Instance.GetMailItems(), null); };
			}
			else if (DragDropHelper.IsOutlookAttachmentDrop(e.Data))
			{
				IList<MailAttachment> attachments = DragDropHelper.ConvertOutlookAttachmentDrop(e.Data);
				upload = delegate { uploadController.Upload(View.Sidebar, well.ID, attachments, null); };
			}
			else
			{
				return;
			}
			View.Sidebar.BeginInvoke(upload);
		}

		private void OnCrawlEvent(object sender, EventArgs e)
		{
			PostToSidebar(UpdateWells);
		}

		private void OnWellRepositoryChanged(object sender, EventArgs e)
		{
			PostToSidebar(UpdateWells);
		}

		private void OnConfigurationChanged(object sender, ConfigurationChangedEventArgs e)
		{
			PostToSidebar(UpdateWells);
		}

		/// <summary>
		/// Raised on the crawl thread when the stored login is refused; the crawler waits while the
		/// user reconfigures, so the dialog is shown synchronously on the sidebar's thread.
		/// </summary>
		private void OnConfigurationInvalidated(object sender, EventArgs e)
		{
			View.Sidebar.Invoke((MethodInvoker)delegate { configurationController.Show(View.Sidebar); });
		}

		private void PostToSidebar(MethodInvoker action)
		{
			if (Disposed)
			{
				return;
			}
			if (View.Sidebar.InvokeRequired)
			{
				View.Sidebar.BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Shows what fits the state: the configure link without a configuration; the well tree
		/// once the crawler has wells; the error label when a crawl failed with none; the loading
		/// indicator otherwise.
		/// </summary>
		private void UpdateWells()
		{
			if (Disposed)
			{
				return;
			}
			try
			{
				WellRepository wells = crawler.WellRepository;
				bool configured = IsConfigured;
				bool hasWells = configured && wells != null;
				bool failed = configured && !hasWells && crawler.CrawlerData.LastCrawlError != null;

				if (hasWells)
				{
					pageView.WellTreeView.AfterSelect -= OnWellSelected;
					pageView.UpdateWellTreeView(wells);
					pageView.WellTreeView.AfterSelect += OnWellSelected;
					pageView.JumpToWellTextBox.GhostIconTextBox.TextBox.AllChoices = wells.GetAllTagNames();
				}
				else
				{
					pageView.WellTreeView.Nodes.Clear();
				}

				pageView.ConfigureLinkLabel.Visible = !configured;
				pageView.WellTreeViewContainer.Visible = hasWells;
				pageView.JumpToWellTextBox.Enabled = hasWells;
				pageView.ErrorLabel.Text = failed ? crawler.CrawlerData.LastCrawlError : string.Empty;
				pageView.ErrorLabel.Visible = failed;
				pageView.LoadingIndicator.Visible = configured && !hasWells && !failed;
			}
			catch (Exception ex)
			{
				log.Error("Failed to update the WellView page.", ex);
			}
		}
	}
}
