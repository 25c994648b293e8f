/*
 * Runs the Roughneck page. The constructor builds the page and one Tab per record type from the
 * page view's controls. Init must run before the page is used: it fetches the page, items-tab and
 * licensing controllers and hooks their events, the configuration controller's, the crawler's and
 * each tab's controls. Searches read the current account's stored records from the data store and
 * match them by reflection on the tab's field names. Account, crawl and page changes rebuild the
 * lists on the sidebar's thread. Dispose removes the page and unhooks the other controllers' and
 * the crawler's events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.Plugin.DataSource.Roughneck.Data;
using Teldera.Plugin.DataSource.Roughneck.SearchableField;
using Teldera.Plugin.DataSource.Roughneck.UI;
using Teldera.Plugin.DataSource.Roughneck.Uploader;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Utility;
using Teldera.Utility.UI;
using Peldetix.Roughneck.Entities;
using Page = Teldera.UI.Controllers.PageModule.Page;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Roughneck.Controllers
{
	/// <summary>
	/// The Roughneck page: a Location, an Equipment and a Work Order tab, each with a search box over
	/// the current account's stored records and a list of the matches. Selecting a record shows its
	/// summary and lists its attachments in the items tab; a drop on the tab uploads to the selected
	/// record; the summary's links open the record in the browser or mail a work order.
	/// </summary>
	public class RoughneckPageController : BaseController
	{
		public const string NAME = "Roughneck.PageController";

		/// <summary>
		/// The key the plug-in's menus open the page with.
		/// </summary>
		public const string PAGE_KEY = ItemsTabController.PAGE_KEY;

		private static readonly ILog logger = LogManager.GetLogger(typeof(RoughneckPageController));

		private readonly DataStoreManager dataStoreManager;
		private readonly ConfigurationController configurationController;
		private readonly Crawler crawler;
		private readonly UploadController uploadController;
		private readonly RoughneckPageView pageView = new RoughneckPageView { Dock = DockStyle.Fill };
		private readonly Page page;
		/// <summary>
		/// Holds one Tab per record type. Search, GetListView and the handlers look tabs up by
		/// type, so any type other than the three added here throws KeyNotFoundException.
		/// </summary>
		private readonly IDictionary<AttachmentParentType, Tab> tabs = new Dictionary<AttachmentParentType, Tab>();

		/// <summary>
		/// These three are set in Init and stay null until then.
		/// </summary>
		private PageController pageController;
		private ItemsTabController itemsTabController;
		private LicensingController licensingController;

		public RoughneckPageController(DataStoreManager dataStoreManager, ConfigurationController configurationController,
			Crawler crawler, UploadController uploadController)
			: base(NAME)
		{
			ArgumentValidator.ValidateNotNull(dataStoreManager, StringLibrary.Parameter_DataStoreManager);
			ArgumentValidator.ValidateNotNull(configurationController, StringLibrary.Parameter_AdminConfigurationController);
			ArgumentValidator.ValidateNotNull(crawler, StringLibrary.Parameter_Crawler);

			this.dataStoreManager = dataStoreManager;
			this.configurationController = configurationController;
			this.crawler = crawler;
			// The upload controller may be null; OnDragDrop then ignores drops.
			this.uploadController = uploadController;

			page = new Page
			{
				Caption = PluginInfo.PLUGIN_NAME,
				Description = PluginInfo.PLUGIN_DESCRIPTION,
				Image = new Icon(Properties.Resources.Logo, new Size(PageController.PAGE_ICON_SIZE, PageController.PAGE_ICON_SIZE)).ToBitmap(),
				Key = PAGE_KEY,
				ContentControl = pageView
			};

			// Each tab gets its record type's controls and icon, and the field enum whose names
			// decide which record properties its search looks at.
			tabs[AttachmentParentType.Location] = new Tab(AttachmentParentType.Location, pageView.LocationTabPage,
				pageView.LocationSearchTextBox, pageView.LocationSummaryInfoPanel, pageView.LocationTitleLabel,
				pageView.LocationTitleIcon, pageView.LocationPageStartMessageLabel, pageView.LocationPictureBox,
				Properties.Resources.LocationIcon, typeof(LocationFieldType));
			tabs[AttachmentParentType.Equipment] = new Tab(AttachmentParentType.Equipment, pageView.EquipmentTabPage,
				pageView.EquipmentSearchTextBox, pageView.EquipmentSummaryInfoPanel, pageView.EquipmentTitleLabel,
				pageView.EquipmentTitleIcon, pageView.EquipmentPageStartMessageLabel, pageView.EquipmentPictureBox,
				Properties.Resources.EquipmentIcon, typeof(EquipmentFieldType));
			tabs[AttachmentParentType.WorkOrder] = new Tab(AttachmentParentType.WorkOrder, pageView.WorkOrderTabPage,
				pageView.WorkOrderSearchTextBox, pageView.WorkOrderSummaryInfoPanel, pageView.WorkOrderTitleLabel,
				pageView.WorkOrderTitleIcon, pageView.WorkOrderPageStartMessageLabel, pageView.WorkOrderPictureBox,
				Properties.Resources.WorkOrderIcon, typeof(WorkOrderFieldType));
		}

		public RoughneckPageView PageView
		{
			get { return pageView; }
		}

		public RoughneckListView GetListView(AttachmentParentType type)
		{
			return tabs[type].ListView;
		}

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(model, view, controllers);

			// The controller map must hold these names with these types, or the lookup or the cast
			// throws.
			pageController = (PageController)controllers[PageController.NAME];
			itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];
			licensingController = (LicensingController)controllers[LicensingController.NAME];

			pageController.AddPage(page);
			pageController.HomePage.PageClicked += OnHomePageClicked;
			pageController.ActivePageChanged += OnActivePageChanged;
			licensingController.LicenseExpiredAndNotActivated += OnLicenseExpiredAndNotActivated;
			configurationController.AuthenticationTokenChanged += OnAuthenticationTokenChanged;
			crawler.CrawlStarted += OnCrawlStarted;
			crawler.CrawlCompleted += OnCrawlCompleted;
			pageView.SwitchAccountLabel.Click += OnSwitchAccountClick;

			foreach (Tab tab in tabs.Values)
			{
				// Each delegate captures this copy made in the loop, so it acts on its own tab
				// whatever rules the compiler applies to the foreach variable.
				Tab current = tab;
				tab.SearchTextBox.GhostIconTextBox.TextChangeCompleted += delegate { ShowSearchResults(current); };
				tab.SearchTextBox.ClearSearchIconLabel.Click += delegate { tab.SearchTextBox.GhostIconTextBox.RealText = String.Empty; ShowSearchResults(current); };
				// Selection changes, including the clearing done by ShowSearchResults, go to
				// OnSelectionChanged.
				tab.ListView.SelectedItems.CollectionChanged += delegate { OnSelectionChanged(current); };
				tab.ListView.RowDoubleClick += delegate { ViewInBrowser(current.Selected); };
				tab.ListView.DragStart += delegate(object sender, DragStartEventArgs e) { OnDragStart(current); };
				tab.Summary.ViewLink.LinkClicked += delegate { ViewInBrowser(current.Selected); };
				tab.Summary.MailLink.LinkClicked += delegate { MailWorkOrder(current.Selected); };
				// Without AllowDrop the tab page raises none of the drag events below.
				tab.TabPage.AllowDrop = true;
				// DragEnter and DragOver share one handler, so the effect is set as soon as the
				// drag arrives and stays current while it moves.
				tab.TabPage.DragEnter += delegate(object sender, DragEventArgs e) { OnDragOver(current, e); };
				tab.TabPage.DragOver += delegate(object sender, DragEventArgs e) { OnDragOver(current, e); };
				tab.TabPage.DragDrop += delegate(object sender, DragEventArgs e) { OnDragDrop(current, e); };
				// Fills each list once at start-up.
				ShowSearchResults(tab);
			}
		}

		public override void Dispose()
		{
			// The Disposed check makes a second call do nothing.
			if (!Disposed)
			{
				base.Dispose();

				// Removes the page and unhooks the outside events hooked in Init, then disposes
				// the view.
				pageController.RemovePage(page.Key);
				pageController.HomePage.PageClicked -= OnHomePageClicked;
				pageController.ActivePageChanged -= OnActivePageChanged;
				licensingController.LicenseExpiredAndNotActivated -= OnLicenseExpiredAndNotActivated;
				configurationController.AuthenticationTokenChanged -= OnAuthenticationTokenChanged;
				crawler.CrawlStarted -= OnCrawlStarted;
				crawler.CrawlCompleted -= OnCrawlCompleted;
				pageView.Dispose();
			}
		}

		/// <summary>
		/// The current account's stored records of the type whose searchable fields (the names of
		/// the tab's field enum) contain the text, ignoring case; all of them for an empty text.
		/// </summary>
		public IList<RoughneckViewItem> Search(AttachmentParentType type, string text)
		{
			var results = new List<RoughneckViewItem>();
			// Without a current account there is nothing to search, and the tab shows its start
			// message.
			string account = configurationController.AccountName;
			if (account == null)
			{
				return results;
			}

			Tab tab = tabs[type];
			foreach (RoughneckRecord record in GetRecords(type, account))
			{
				if (Matches(record, tab.SearchableFields, text))
				{
					// Each match becomes a view item that carries the record's type, the account
					// it came from, its display text and the tab's small icon.
					results.Add(new RoughneckViewItem(new RoughneckItem(record.Id, record.Id, type, account, GetDisplayText(record)), tab.SmallIcon));
				}
			}

			// Results are sorted by display text in current-culture order, ignoring case: 'beta'
			// and 'Alpha' come out as 'Alpha', 'beta'.
			results.Sort((x, y) => String.Compare(x.Item.DisplayText, y.Item.DisplayText, StringComparison.CurrentCultureIgnoreCase));
			return results;
		}

		#region Private Methods

		private IEnumerable<RoughneckRecord> GetRecords(AttachmentParentType type, string account)
		{
			// Any type other than Location or Equipment reads work orders, as Tab.GetRecordType
			// does.
			IEnumerable<RoughneckRecord> records =
				type == AttachmentParentType.Location ? (IEnumerable<RoughneckRecord>)dataStoreManager.Record.GetRecords<LocationLocal>(null, account)
				: type == AttachmentParentType.Equipment ? (IEnumerable<RoughneckRecord>)dataStoreManager.Record.GetRecords<EquipmentLocal>(null, account)
				: dataStoreManager.Record.GetRecords<WorkOrderLocal>(null, account);
			return records;
		}

		private RoughneckRecord GetRecord(RoughneckItem item)
		{
			// A linear scan of the account's records. It returns null when the record is no longer
			// stored; the summary then stays empty and mailing is skipped.
			foreach (RoughneckRecord record in GetRecords(item.Type, item.RelatedAccount))
			{
				if (record.Id == item.Id)
				{
					return record;
				}
			}
			return null;
		}

		private static bool Matches(RoughneckRecord record, IEnumerable<PropertyInfo> fields, string text)
		{
			// A null or empty text matches every record.
			if (String.IsNullOrEmpty(text))
			{
				return true;
			}

			foreach (PropertyInfo field in fields)
			{
				object value = field.GetValue(record, null);
				// A record matches on a substring of any field's string form: the text 'ok'
				// matches a Name of 'Brook Unit'. Null values never match.
				if (value != null && value.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The text Helper builds for the record; where that needs one of the hidden strings, the
		/// record's id.
		/// </summary>
		private static string GetDisplayText(RoughneckRecord record)
		{
			try
			{
				if (record is LocationLocal)
				{
					return Helper.GenerateDisplayText((LocationLocal)record);
				}
				if (record is EquipmentLocal)
				{
					return Helper.GenerateDisplayText((EquipmentLocal)record);
				}
				return Helper.GenerateDisplayText((WorkOrderLocal)record);
			}
			catch (HiddenStringException)
			{
				// Falls back to the id, so one record whose display text cannot be built does not
				// abort the search.
				return record.Id.ToString();
			}
		}

		private void ShowSearchResults(Tab tab)
		{
			// The text is trimmed, so a text of only spaces lists every record.
			string text = tab.SearchTextBox.GhostIconTextBox.RealText.Trim();
			// Selected is reset first, so picking the same record again after a new search counts
			// as a new selection.
			tab.Selected = null;
			tab.ListView.SelectedItems.Clear();
			tab.ListView.DataSource = Search(tab.Type, text);
			// The new list has no selection, so only the list or the start message is shown.
			ShowSummary(tab, null);
		}

		private void OnSelectionChanged(Tab tab)
		{
			RoughneckViewItem selected = Helper.GetFirstRoughneckViewItem(tab.ListView.SelectedItems);
			// An empty selection, or one whose first item is the record already shown, leaves the
			// summary and the items tab as they are.
			if (selected == null || (tab.Selected != null && tab.Selected.Equals(selected.Item)))
			{
				return;
			}

			tab.Selected = selected.Item;
			ShowSummary(tab, selected.Item);
			// The items tab shows the attachments found by the parent query built from the
			// record's type and id.
			itemsTabController.ShowItems(Helper.BuildParentSearchQuery(selected.Item.Type, selected.Item.Id),
				selected.Item.DisplayText, tab.SmallIcon, null, null, true);
		}

		/// <summary>
		/// With no record: the start message while nothing is searched; with one: its title and
		/// summary under the list.
		/// </summary>
		private void ShowSummary(Tab tab, RoughneckItem item)
		{
			// This relies on DataSource being set, which ShowSearchResults does before every call.
			bool hasList = tab.ListView.DataSource.Count > 0;
			tab.ListView.Visible = hasList;
			// An empty list is replaced by the start message and the picture.
			tab.StartMessageLabel.Visible = tab.PictureBox.Visible = !hasList;
			tab.TitleLabel.Visible = tab.TitleIcon.Visible = tab.Summary.Visible = item != null;
			tab.Summary.ClearAllSummaryInfo();
			// The list reaches to 30 pixels above the summary, or to the tab's bottom when no
			// record is shown, and is never under 40 pixels. A list top of 60 and a summary top of
			// 300 give 210; with no record, a client height of 500 gives 440.
			tab.ListView.Height = Math.Max(40, (item != null ? tab.Summary.Top - 30 : tab.TabPage.ClientSize.Height) - tab.ListView.Top);
			if (item == null)
			{
				return;
			}

			tab.TitleLabel.Text = item.DisplayText;
			// The title and summary are then stacked 4 pixels apart below the resized list.
			tab.TitleLabel.Top = tab.TitleIcon.Top = tab.ListView.Bottom + 4;
			tab.Summary.Top = tab.TitleLabel.Bottom + 4;

			// The record is read back from the data store on each call, so the summary shows the
			// stored values.
			RoughneckRecord record = GetRecord(item);
			var location = record as LocationLocal;
			var equipment = record as EquipmentLocal;
			var workOrder = record as WorkOrderLocal;
			if (location != null)
			{
				// Arguments go in title and content pairs. AddSummary reads them two at a time, so
				// an odd count would run past the end of the array.
				AddSummary(tab, "Well ID", location.WellId, "Name", location.Name, "Type", location.Type,
					"Status", location.Status, "District", location.District, "Area", location.Area,
					"Field", location.Field, "Contact", location.ContactName, "Phone", location.ContactPhone);
			}
			else if (equipment != null)
			{
				AddSummary(tab, "Description", equipment.Description, "A number", equipment.ANumber.ToString(),
					"PRN", equipment.PrnNumber, "Serial number", equipment.SerialNumber,
					"Field tag", equipment.FieldTagNumber, "Status", equipment.Status);
			}
			else if (workOrder != null)
			{
				AddSummary(tab, "Work order", workOrder.Id.ToString(), "Description", workOrder.Description,
					"Group", workOrder.GroupName, "Status", workOrder.StatusType,
					"Maintenance", workOrder.MaintenanceType,
					"Expected", workOrder.ExpectedCompletion.ToShortDateString());
			}
		}

		private static void AddSummary(Tab tab, params string[] titlesAndContents)
		{
			for (int i = 0; i < titlesAndContents.Length; i += 2)
			{
				tab.Summary.AddSummaryInfo(titlesAndContents[i], titlesAndContents[i + 1]);
			}
		}

		private void ViewInBrowser(RoughneckItem item)
		{
			// Double-clicks and link clicks with nothing selected do nothing.
			if (item == null)
			{
				return;
			}

			try
			{
				Helper.ViewRoughneckItemInBrowser(item);
			}
			catch (Exception exception)
			{
				ShowError("The record could not be opened in Roughneck.", exception);
			}
		}

		private void MailWorkOrder(RoughneckItem item)
		{
			// Only a stored work order can be mailed; other records, or a record that is no longer
			// stored, are ignored.
			var workOrder = item == null ? null : GetRecord(item) as WorkOrderLocal;
			if (workOrder == null)
			{
				return;
			}

			try
			{
				// Opens the default mail handler with a subject and a body but no recipient. Both
				// are escaped, so a subject of 'A&B' goes as 'A%26B' and cannot split the query.
				Process.Start(String.Format("mailto:?subject={0}&body={1}", Uri.EscapeDataString(item.DisplayText),
					Uri.EscapeDataString(Helper.GetWorkOrderTextEmailBody(workOrder))));
			}
			catch (Exception exception)
			{
				ShowError("The work order could not be mailed.", exception);
			}
		}

		private void OnDragStart(Tab tab)
		{
			if (tab.Selected != null)
			{
				// The drag carries the selected record's display text as a string.
				tab.ListView.DoDragDrop(tab.Selected.DisplayText, DragDropEffects.Copy);
			}
		}

		private void OnDragOver(Tab tab, DragEventArgs e)
		{
			// Copy is offered only when a record is selected and the data is files, an Outlook
			// message or an Outlook attachment.
			e.Effect = tab.Selected != null && (e.Data.IsFileDrop() || e.Data.IsOutlookEmailDrop() || e.Data.IsOutlookAttachmentDrop())
				? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void OnDragDrop(Tab tab, DragEventArgs e)
		{
			if (tab.Selected != null && uploadController != null)
			{
				// The dropped data is uploaded to the record selected in the tab it was dropped
				// on.
				uploadController.Upload(tab.Selected, e.Data);
			}
		}

		private void OnHomePageClicked(object sender, PageClickedEventArgs e)
		{
			// Clicks on other home page entries are ignored.
			if (e.PageKey != PAGE_KEY)
			{
				return;
			}

			// Signed out, the sign-in form comes first (with a valid module licence); the page opens
			// either way and shows the current account's records.
			if (licensingController.IsModuleLicenseValid(PluginInfo.PLUGIN_NAME) && configurationController.AuthenticationToken == null)
			{
				configurationController.ShowConfigurationForm(View.Sidebar, null);
			}
			pageController.ActivePageKey = PAGE_KEY;
		}

		private void OnActivePageChanged(object sender, ActivePageChangedEventArgs e)
		{
			// Each time this page becomes active, all three lists are reloaded, which also drops
			// any selection.
			if (pageController.ActivePageKey == PAGE_KEY)
			{
				foreach (Tab tab in tabs.Values)
				{
					ShowSearchResults(tab);
				}
			}
		}

		private void OnAuthenticationTokenChanged(object sender, EventArgs e)
		{
			// OnUiThread moves the refresh to the sidebar's thread when the event is raised on
			// another thread.
			OnUiThread(delegate
			{
				foreach (Tab tab in tabs.Values)
				{
					// The search text is cleared because the lists now belong to a different
					// account or to none.
					tab.SearchTextBox.GhostIconTextBox.RealText = String.Empty;
					ShowSearchResults(tab);
				}
			});
		}

		private void OnCrawlStarted(object sender, EventArgs e)
		{
			OnUiThread(delegate
			{
				pageView.ErrorLabel.Visible = false;
				// The loading indicator shows only when CrawlSuccessful equals false; any other
				// value keeps it hidden.
				pageView.LoadingIndicator.Visible = crawler.CrawlerData.CrawlSuccessful == false;
			});
		}

		private void OnCrawlCompleted(object sender, EventArgs e)
		{
			OnUiThread(delegate
			{
				pageView.LoadingIndicator.Visible = false;
				// The error label stays visible until the next crawl starts.
				pageView.ErrorLabel.Visible = crawler.CrawlerData.LastCrawlError != null;
				foreach (Tab tab in tabs.Values)
				{
					// Only tabs with no selected record are refreshed, so a summary on screen is
					// not reset by a crawl.
					if (tab.Selected == null)
					{
						ShowSearchResults(tab);
					}
				}
			});
		}

		private void OnLicenseExpiredAndNotActivated(object sender, LicenseExpiredEventArgs e)
		{
			if (e.ModuleName == PluginInfo.PLUGIN_NAME)
			{
				// Signing out raises AuthenticationTokenChanged, which empties the lists through
				// OnAuthenticationTokenChanged.
				configurationController.SignOut();
			}
		}

		private void OnSwitchAccountClick(object sender, EventArgs e)
		{
			configurationController.ShowAccountManagementForm(View.Sidebar);
		}

		private void OnUiThread(MethodInvoker action)
		{
			if (View.Sidebar.InvokeRequired)
			{
				// BeginInvoke only queues the action, so this returns before it runs; on the
				// sidebar's own thread the action runs at once.
				View.Sidebar.BeginInvoke(action);
			}
			else
			{
				action();
			}
		}

		private void ShowError(string message, Exception exception)
		{
			logger.Error(message, exception);
			// The full exception goes to the log; the user sees the message and the exception's
			// text.
			MessageBox.Show(View.Sidebar, message + Environment.NewLine + exception.Message, Helper.APPLICATION_NAME,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#endregion

		/// <summary>
		/// The controls of one tab and its selected record.
		/// </summary>
		private sealed class Tab
		{
			public Tab(AttachmentParentType type, TabPage tabPage, SearchTextBox searchTextBox, SummaryInfoPanel summary,
				Label titleLabel, Label titleIcon, Label startMessageLabel, PictureBox pictureBox, Icon icon, Type fieldEnum)
			{
				Type = type;
				TabPage = tabPage;
				SearchTextBox = searchTextBox;
				Summary = summary;
				TitleLabel = titleLabel;
				TitleIcon = titleIcon;
				StartMessageLabel = startMessageLabel;
				PictureBox = pictureBox;
				// The type icon is rescaled to 16x16 for the list rows and the items tab.
				SmallIcon = new Icon(icon, 16, 16).ToBitmap();
				// The Mono.Runtime type exists only under Mono, which is how this detects that
				// runtime.
				if (System.Type.GetType("Mono.Runtime") != null)
				{
					// Mono's stand-in for the Windows UI font is taller than the summary's 13-pixel
					// rows, and Mono draws no text that does not fit: a smaller size fits.
					summary.Font = new Font(summary.Font.FontFamily, 7.5f);
				}

				var fields = new List<PropertyInfo>();
				foreach (string name in Enum.GetNames(fieldEnum))
				{
					// Each enum name is looked up as a public property of the record type; a name
					// with no such property adds null.
					fields.Add(GetRecordType(type).GetProperty(name));
				}
				SearchableFields = fields;

				// The list sits 4 pixels below the search box, as wide as it, and stretches
				// sideways with the page; ShowSummary sets its height.
				ListView = new RoughneckListView
				{
					Location = new Point(searchTextBox.Left, searchTextBox.Bottom + 4),
					Width = searchTextBox.Width,
					Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
				};
				tabPage.Controls.Add(ListView);
				// Brought to the front so it draws over the tab's other controls where they
				// overlap.
				ListView.BringToFront();
			}

			public AttachmentParentType Type { get; private set; }
			public TabPage TabPage { get; private set; }
			public SearchTextBox SearchTextBox { get; private set; }
			public SummaryInfoPanel Summary { get; private set; }
			public Label TitleLabel { get; private set; }
			public Label TitleIcon { get; private set; }
			public Label StartMessageLabel { get; private set; }
			public PictureBox PictureBox { get; private set; }
			public Image SmallIcon { get; private set; }
			public IList<PropertyInfo> SearchableFields { get; private set; }
			public RoughneckListView ListView { get; private set; }
			/// <summary>
			/// The record whose summary is shown; ShowSearchResults resets it to null.
			/// </summary>
			public RoughneckItem Selected { get; set; }

			private static Type GetRecordType(AttachmentParentType type)
			{
				// Any type other than Location or Equipment maps to work orders, matching
				// GetRecords.
				return type == AttachmentParentType.Location ? typeof(LocationLocal)
					: type == AttachmentParentType.Equipment ? typeof(EquipmentLocal) : typeof(WorkOrderLocal);
			}
		}
	}
}
