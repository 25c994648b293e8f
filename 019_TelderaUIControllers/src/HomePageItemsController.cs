using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;

using Teldera.DataStore;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.UI.Resources;
using Teldera.Utility;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// This is the controller class, which provides full access to the underlying data
    /// model for Homepage Items.
    /// </summary>
    public class HomePageItemsController : BaseController
    {
        #region Fields

        /// <summary>
        /// The name of this controller.
        /// </summary>
        public const string NAME = "HomePageItemsController";

        /// <summary>
        /// The controllers this controller depends on.
        /// </summary>
        private static readonly string[] _requiredControllers = new string[]
        {
            ControllerRegistry.Names.PageController,
            ControllerRegistry.Names.ItemsTabController
        };

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(HomePageItemsController));

        /// <summary>
        /// The data store manager providing the items.
        /// </summary>
        private readonly DataStoreManager _dataStoreManager;

        /// <summary>
        /// The image shown in the page tab.
        /// </summary>
        private Image _pageImage;

        /// <summary>
        /// The page controller.
        /// </summary>
        private PageController _pageController;

        /// <summary>
        /// The items tab controller.
        /// </summary>
        private ItemsTabController _itemsTabController;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HomePageItemsController"/> class.
        /// </summary>
        public HomePageItemsController(DataStoreManager dataStoreManager)
            : base(ControllerRegistry.Names.HomePageItemsController, _requiredControllers)
        {
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
            _dataStoreManager = dataStoreManager;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// <para>Implementation for IController.Init().</para>
        /// </summary>
        /// <see cref="IController.Init"/>
        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            // Wire an event handler for changes in an item
            _dataStoreManager.Item.ItemsCreated += DataStore_Item_ItemsCreated;
            _dataStoreManager.Item.ItemsUpdated += DataStore_Item_ItemsUpdated;
            _dataStoreManager.Item.ItemsDeleted += DataStore_Item_ItemsDeleted;

            // get a reference to our controllers
            _pageController = ((PageController)controllers[ControllerRegistry.Names.PageController]);
            // Both lookups assume the registry has already created the required controllers; a
            // missing key throws KeyNotFoundException here.
            _itemsTabController = (ItemsTabController)controllers[ControllerRegistry.Names.ItemsTabController];

            // pre-load home page tab image
            _pageImage = HomePageImages.TabTitle;

            // wire event handlers to respond to page changes
            _pageController.ActivePageChanged += PageController_ActivePageChanged;

            // Wait for the sidebar window to appear before fetching the data items
            // to make it appear more quickly
            view.Sidebar.Shown += SidebarForm_Shown;
        }

        /// <summary>
        /// <para>Overrides BaseController.Dispose.</para>
        /// </summary>
        /// <see cref="IController.Dispose"/>
        public override void Dispose()
        {
            // Unwiring only on the first Dispose; _pageController must have been set by Init,
            // otherwise this throws.
            if (!Disposed)
            {
                // Unwire event handlers
                _dataStoreManager.Item.ItemsCreated -= DataStore_Item_ItemsCreated;
                _dataStoreManager.Item.ItemsUpdated -= DataStore_Item_ItemsUpdated;
                _dataStoreManager.Item.ItemsDeleted -= DataStore_Item_ItemsDeleted;
                _pageController.ActivePageChanged -= PageController_ActivePageChanged;
                View.Sidebar.Shown -= SidebarForm_Shown;
            }

            // Call Dispose on the parent class
            base.Dispose();
        }

        /// <summary>
        /// Displays the items for the HomePage page
        /// </summary>
        /// <param name="loadHomePageItems">if set to <c>true</c> [load home page items].</param>
        private void DisplayPageTabGroup(bool loadHomePageItems)
        {
            // The whole library is listed under the same caption the modules page gives it.
            _itemsTabController.ShowAllItems(LocalizedText.LIST_ALL_ITEMS_CAPTION, _pageImage, loadHomePageItems);
        }

        /// <summary>
        /// Item created event handler
        /// </summary>
        private void DataStore_Item_ItemsCreated(object sender, ItemsCreatedEventArgs e)
        {
            // Data store events can arrive on a worker thread. They are re-posted to the UI thread
            // with the same sender and args, then the method returns so the list is only touched
            // on that thread.
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(
                    new EventHandler<ItemsCreatedEventArgs>(DataStore_Item_ItemsCreated), new object[] { sender, e });
                return;
            }

            // Changes made while another page is active are ignored; the list is rebuilt with
            // fresh data when the home page becomes active again.
            if (_pageController.ActivePageKey == PageController.HOME_PAGE_KEY)
            {
                // false asks ShowAllItems not to reload home page items, unlike a page switch or
                // first show, which pass true.
                DisplayPageTabGroup(false);
            }
        }

        /// <summary>
        /// Item updated event handler
        /// </summary>
        private void DataStore_Item_ItemsUpdated(object sender, ItemsUpdatedEventArgs e)
        {
            // Same UI-thread marshalling as for created items. BeginInvoke does not wait, so the
            // refresh runs after the data store call returns.
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(
                    new EventHandler<ItemsUpdatedEventArgs>(DataStore_Item_ItemsUpdated), new object[] { sender, e });
                return;
            }

            if (_pageController.ActivePageKey == PageController.HOME_PAGE_KEY)
            {
                DisplayPageTabGroup(false);
            }
        }

        /// <summary>
        /// Item deleted event handler
        /// </summary>
        private void DataStore_Item_ItemsDeleted(object sender, ItemsDeletedEventArgs e)
        {
            // Same UI-thread marshalling as for created items.
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(
                    new EventHandler<ItemsDeletedEventArgs>(DataStore_Item_ItemsDeleted), new object[] { sender, e });
                return;
            }

            if (_pageController.ActivePageKey == PageController.HOME_PAGE_KEY)
            {
                DisplayPageTabGroup(false);
            }
        }

        /// <summary>
        /// This method gets called when the user switches to and out of a tab.
        /// </summary>
        private void PageController_ActivePageChanged(object sender, ActivePageChangedEventArgs e)
        {
            // The event fires both when entering and when leaving a tab, so only activation of
            // this page triggers a full reload.
            if (_pageController.ActivePageKey == PageController.HOME_PAGE_KEY)
            {
                DisplayPageTabGroup(true);
            }
        }

        /// <summary>
        /// Sidebar form shown handler
        /// </summary>
        private void SidebarForm_Shown(object sender, EventArgs e)
        {
            // The first load runs once the window has been shown, so the window can appear before
            // items are fetched.
            DisplayPageTabGroup(true);
        }

        #endregion Methods
    }
}
