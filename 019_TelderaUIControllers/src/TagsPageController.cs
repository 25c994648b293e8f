/*
 * Provides the Tags page of the sidebar: a filterable, sorted list of every tag in the data store,
 * where selecting tags shows the items that carry all of them in the items tab. The constructor
 * loads every tag into _tags, the full sorted set. _tagRows holds only the tags that pass the
 * current name filter and is the list view's data source. Init needs the PageController and
 * ItemsTabController from the controllers map. It registers the page and subscribes to page, data
 * store, search box, selection and sidebar events, and Dispose detaches the same handlers. Tag
 * events from the data store are re-posted to the UI thread before they touch either list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using Teldera.Utility;

using Teldera.Entities;
using Teldera.Search;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.DataStore;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.DragDrop;
using Teldera.UI.Resources;

using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
	#region Class TagsPageController
	public class TagsPageController : BaseController
	{

        // Constructor
        public TagsPageController(DataStoreManager dataStoreManager)
            : base(NAME, DEPENDENCIES)
		{
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");

			_dataStoreManager = dataStoreManager;

			_page.ContentControl = _pageView;

			// Existing tags are read from the data store only here; after Init, later changes
			// arrive only through TagsCreated, TagsUpdated and TagsDeleted.
			foreach (Tag tag in dataStoreManager.Tag.GetAllTags())
			{
				_tags.Add(new TagViewItem(tag));
			}

            // The list is bound before the first fill, so the rows added by ReloadTagRows go
            // straight to the view.
            _pageView.TagListView.DataSource = _tagRows;
            ReloadTagRows();
        }

        // Redeclarations
		public new const string NAME = "TagsPageController";

		private const string PAGE_KEY = NAME;

		private static readonly ILog _logger = LogManager.GetLogger(typeof(TagsPageController));

		// Member data
		private readonly DataStoreManager _dataStoreManager;

		private PageController _pageController;
		private ItemsTabController _itemsTabController;

		private readonly TagsPageView _pageView = new TagsPageView() {Dock = DockStyle.Fill};
		private readonly Page _page = new Page() {Caption = "Tags", Description = "Browse your items by tag", Image = new Icon(GeneralResources.Tag, new Size(48, 48)).ToBitmap(), Key = PAGE_KEY};

		/// <summary>
		/// Holds every known tag whatever the filter, so a new search keyword can rebuild _tagRows
		/// without going back to the data store.
		/// </summary>
		private readonly ICollection<TagViewItem> _tags = new Teldera.Utility.SortedSet<TagViewItem>();
		private readonly SortedBindableList<TagViewItem> _tagRows = new SortedBindableList<TagViewItem>();
		/// <summary>
		/// Replaced, not modified, whenever the search text changes; every path that adds rows
		/// tests tag names against it.
		/// </summary>
		private StringFilter _tagNameFilter = new StringFilter(string.Empty, FilterType.Contains);

        /// <summary>
        /// Init casts the entries stored under these names in the controllers map, so both
        /// controllers must be present there.
        /// </summary>
        private static readonly string[] DEPENDENCIES =
			new[]
				{
					PageController.NAME,
					ItemsTabController.NAME
				};

		// Handlers
        private void PageViewPageClicked(object sender, PageClickedEventArgs e)
		{
			if (e.PageKey == PAGE_KEY)
			{
				_pageController.ActivePageKey = PAGE_KEY;
			}
		}

        private void PageContentDragOver(object sender, PageDragOverEventArgs e)
		{
            // Drags over the tags page entry get DragDropEffects.None, so the drop-target feedback
            // on the home page list shows that nothing can be dropped here.
            if (e.PageKey == _page.Key)
            {
                // This is the tags page
                DropTargetHelper.DragEnter(_pageController.HomePage.ContentListView, e.DragEventArgs.Data, new Point(e.DragEventArgs.X, e.DragEventArgs.Y), DragDropEffects.None);
                DropTargetHelper.DragOver(new Point(e.DragEventArgs.X, e.DragEventArgs.Y), DragDropEffects.None);
            }
		}

		/// <summary>
		/// Rebuilds _tagRows from _tags through the current filter, then clears the list view's
		/// selection.
		/// </summary>
		private void ReloadTagRows()
		{
			// Since this is heavy, we try to suspend events
			_tagRows.SuspendEvents();

			// Clear all the tags
			_tagRows.Clear();

			// Now add the tags again
			foreach (TagViewItem tag in _tags)
			{
				if (_tagNameFilter.IsFilterSatisfied(tag.Tag.Name))
					_tagRows.Add(tag);
			}

			_pageView.TagListView.SelectedItems.Clear();

			// Resume events
			_tagRows.ResumeEvents();
		}

		/// <summary>
		/// Pushes the current selection to the items tab. With "work" and "home" selected,
		/// GetAttachedItems with And returns the items tagged with both. Each item becomes an (Id =
		/// x And Source = y) query, the union of those queries is shown, and the caption reads
		/// "work, home". With nothing selected, the tab lists all items instead.
		/// </summary>
		private void UpdateTabSelectedTags()
		{
			ICollection<TagViewItem> items = _pageView.TagListView.SelectedItems;

			// Are there items selected?
			if (items.Count == 0)
			{
				_itemsTabController.ShowAllItems(LocalizedText.LIST_ALL_ITEMS_CAPTION, _page.Image, true);
				return;
			}

			// Get all selected tags
			IList<Tag> selectedTags = new List<Tag>(items.Count);
			IList<string> tagNames = new List<string>(items.Count);

			foreach (TagViewItem tagViewItem in items)
			{
				selectedTags.Add(tagViewItem.Tag);
				tagNames.Add(tagViewItem.Tag.Name);
			}

			// The items attached to every selected tag, as a query on their ids and sources
			IList<ISearchQuery> itemQueries = new List<ISearchQuery>();

			foreach (Item item in _dataStoreManager.ItemTag.GetAttachedItems(selectedTags, CompositionType.And))
			{
				// Each item is matched on Id and Source together, not on Id alone.
				itemQueries.Add(new CompositeSearchQuery(CompositionType.And, new SimpleSearchQuery(ItemProperty.Id, ComparisonType.Equal, item.Id), new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, item.Source)));
			}

			_itemsTabController.ShowItems(new CompositeSearchQuery(CompositionType.Union, itemQueries), string.Join(", ", tagNames), _page.Image, null, null, true);
		}

        private void TagsCreated(object sender, TagsCreatedEventArgs e)
		{
			// Data store events may be raised on another thread; in that case the handler re-posts
			// itself to the sidebar's UI thread and returns at once.
			if (View.Sidebar.InvokeRequired)
			{
				View.Sidebar.BeginInvoke(new EventHandler<TagsCreatedEventArgs>(TagsCreated), sender, e);
				return;
			}

			// Events are suspended so that adding a batch of tags does not refresh the list once
			// per tag.
			_tagRows.SuspendEvents();

			foreach (Tag tag in e.Tags)
			{
				TagViewItem tagViewItem = new TagViewItem(tag);

				_tags.Add(tagViewItem);

				// A new tag always joins _tags but becomes a visible row only if its name passes
				// the current filter.
				if (_tagNameFilter.IsFilterSatisfied(tag.Name))
					_tagRows.Add(tagViewItem);
			}

			_tagRows.ResumeEvents();
		}

        private void TagsUpdated(object sender, TagsUpdatedEventArgs e)
		{
			if (View.Sidebar.InvokeRequired)
			{
				View.Sidebar.BeginInvoke(new EventHandler<TagsUpdatedEventArgs>(TagsUpdated), sender, e);
				return;
			}

			_tagRows.SuspendEvents();

			// Find all items that are selected and were updated
			ICollection<TagViewItem> updatedSelectedTags = new List<TagViewItem>();

			// OldTags and NewTags are paired by index, so OldTags must hold at least as many
			// entries as NewTags.
			for (int i = 0; i < e.NewTags.Count; ++i)
			{
				// The existing row is found through a new TagViewItem built from the old tag, so
				// Contains and Remove depend on how TagViewItem compares instances.
				TagViewItem tagRow = new TagViewItem(e.OldTags[i]);

				// Check if this tag is selected
				if (_pageView.TagListView.SelectedItems.Contains(tagRow))
					updatedSelectedTags.Add(tagRow);

				// The old row is removed and a new one is added, so the sorted lists place the tag
				// by its new values, and the filter is tested against the new name.
				_tagRows.Remove(tagRow);
				_tags.Remove(tagRow);

				TagViewItem updatedTagRow = new TagViewItem(e.NewTags[i]);

				_tags.Add(updatedTagRow);

				if (_tagNameFilter.IsFilterSatisfied(e.NewTags[i].Name))
					_tagRows.Add(updatedTagRow);
			}

			// Remove all updated tags from the selection
			_pageView.TagListView.SelectedItems.Remove(updatedSelectedTags);

			_tagRows.ResumeEvents();
		}

        private void TagsDeleted(object sender, TagsDeletedEventArgs e)
		{
			if (View.Sidebar.InvokeRequired)
			{
				View.Sidebar.BeginInvoke(new EventHandler<TagsDeletedEventArgs>(TagsDeleted), sender, e);
				return;
			}

			ICollection<TagViewItem> deletedSelectedTags = new List<TagViewItem>();

			_tagRows.SuspendEvents();

			foreach (Tag tag in e.Tags)
			{
				TagViewItem tagViewItem = new TagViewItem(tag);

				// Check if this tag is selected
				if (_pageView.TagListView.SelectedItems.Contains(tagViewItem))
					deletedSelectedTags.Add(tagViewItem);

				// Removing from both collections keeps _tags and _tagRows consistent, so a later
				// ReloadTagRows cannot bring a deleted tag back.
				_tags.Remove(tagViewItem);
				_tagRows.Remove(tagViewItem);
			}

			// Remove all deleted tags from the selection
			_pageView.TagListView.SelectedItems.Remove(deletedSelectedTags);

			_tagRows.ResumeEvents();
		}

        private void PageControllerActivePageChanged(object sender, ActivePageChangedEventArgs e)
		{
			//Check if it is the tags page that has been activated
			if (_pageController.ActivePageKey == PAGE_KEY)
			{
				// The selection reaches the items tab only while this page is active, so
				// activating the page re-applies whatever is currently selected.
				UpdateTabSelectedTags();
			}
		}

		private void SidebarFormSidebarRightToLeftChanged(object sender, EventArgs e)
		{
			//Check if it is the tags page that is active
			if (_pageController.ActivePageKey == PAGE_KEY)
			{
				// A change of layout direction re-sends the selection so the items tab is rebuilt.
				UpdateTabSelectedTags();
			}
		}

		private void TagListViewSelectedItemsChanged(object sender, CollectionChangedEventArgs<TagViewItem> e)
		{
			//Check if it is the tags page that is active
			if (_pageController.ActivePageKey == PAGE_KEY)
			{
				UpdateTabSelectedTags();
			}
		}

		private void SidebarSliverSearchTextBoxTextChanged(object sender, EventArgs e)
		{
			// The keyword is first set on the rows present before the reload; ReloadTagRows then
			// keeps only the tags that pass a Contains filter on that keyword.
			string keyword = _pageView.SearchTextBox.GhostIconTextBox.RealText;
			
			// Highlight it

			foreach (TagViewRow tagViewRow in _pageView.TagListView.RowCollection)
			{
				tagViewRow.NameLabel.KeyWord = keyword;
			}

			_tagNameFilter = new StringFilter(keyword, FilterType.Contains);

			ReloadTagRows();
		}

        private void SidebarSliverMouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel events come from the whole sidebar and are passed to the tag list only while
            // this page is visible and under the mouse.
            if (_pageView.Visible
                && SidebarForm.ContainsMousePosition(_pageView))
            {
                _pageView.TagListView.HandleMouseWheelEvent(e);
            }
        }

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			// Try to locate the controllers
			base.Init(model, view, controllers);

			// A missing entry in the controllers map makes this indexer throw, which ends Init
			// before any event is hooked.
			_pageController = (PageController)controllers[PageController.NAME];
			_itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];

			_pageController.AddPage(_page);
			_pageController.HomePage.PageClicked += PageViewPageClicked;
			_pageController.HomePage.PageDragOver += PageContentDragOver;
			_pageController.ActivePageChanged += PageControllerActivePageChanged;

			_dataStoreManager.Tag.TagsCreated += TagsCreated;
			_dataStoreManager.Tag.TagsUpdated += TagsUpdated;
			_dataStoreManager.Tag.TagsDeleted += TagsDeleted;

			_pageView.SearchTextBox.GhostIconTextBox.TextChangeCompleted += SidebarSliverSearchTextBoxTextChanged;
			_pageView.TagListView.SelectedItems.CollectionChanged += TagListViewSelectedItemsChanged;
			view.Sidebar.MouseWheel += SidebarSliverMouseWheel;
			view.Sidebar.RightToLeftChanged += SidebarFormSidebarRightToLeftChanged;
		}

		public override void Dispose()
		{
			// Detaching uses _pageController, which only Init assigns, so this path expects Init
			// to have run.
			if (!Disposed)
			{
				_pageController.HomePage.PageClicked -= PageViewPageClicked;
				_pageController.HomePage.PageDragOver -= PageContentDragOver;
				_pageController.ActivePageChanged -= PageControllerActivePageChanged;
				_pageController.RemovePage(PAGE_KEY);

				_dataStoreManager.Tag.TagsCreated -= TagsCreated;
				_dataStoreManager.Tag.TagsUpdated -= TagsUpdated;
				_dataStoreManager.Tag.TagsDeleted -= TagsDeleted;

				_pageView.SearchTextBox.GhostIconTextBox.TextChangeCompleted -= SidebarSliverSearchTextBoxTextChanged;
				_pageView.TagListView.SelectedItems.CollectionChanged -= TagListViewSelectedItemsChanged;
				View.Sidebar.MouseWheel -= SidebarSliverMouseWheel;
				View.Sidebar.RightToLeftChanged -= SidebarFormSidebarRightToLeftChanged;
			}

			base.Dispose();
		}
	}
	#endregion
}
