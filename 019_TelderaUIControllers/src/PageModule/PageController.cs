/*
 * Keeps the set of pages shown in the sidebar and tracks which one is active. Pages live in a
 * dictionary by key, while the home page is built here, held apart under HOME_PAGE_KEY and active
 * at start. Adding a page puts its hidden content control into the sidebar's page panel and, for
 * AddPage, an icon item into the home page's list. Setting ActivePageKey raises
 * BeforeActivePageChange, which can cancel the switch, then swaps content visibility and raises
 * ActivePageChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using log4net;
using Teldera.Utility;
using Teldera.UI.Framework;
using Teldera.UI.Resources;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers.PageModule
{
    public class PageController : BaseController
    {

        private static readonly ILog _log = LogManager.GetLogger(typeof(PageController));

        /// <summary>
        /// The home page's key. AddPage and AddNoIconPage refuse it and RemovePage returns false
        /// for it, so the home page is never replaced or removed.
        /// </summary>
        public const string HOME_PAGE_KEY = "Teldera.UI.Controllers.Page.HomePage";
        private static readonly string[] _empty=new string[]{};
        /// <summary>
        /// Holds every page except the home page; lookups below check HOME_PAGE_KEY alongside this
        /// dictionary.
        /// </summary>
        private readonly IDictionary<string, Page> _pages = new Dictionary<string, Page>();
        private readonly HomePage _homePage;

        public const int PAGE_ICON_SIZE = 48;
        public const string NAME="PageController";

        private string _activePageKey;
        /// <summary>
        /// Backing fields for the two events, combined and removed by hand in the accessors below
        /// and invoked by OnActivePageChanged and OnBeforeActivePageChange.
        /// </summary>
        private EventHandler<ActivePageChangedEventArgs> _activePageChanged;

        private EventHandler<BeforeActivePageChangeEventArgs> _beforeActivePageChange;

        public event EventHandler<ActivePageChangedEventArgs> ActivePageChanged
        {
            add
            {
                _activePageChanged = (EventHandler<ActivePageChangedEventArgs>)Delegate.Combine(
                        _activePageChanged,
                        value
                    );
            }
            remove
            {
                _activePageChanged = (EventHandler<ActivePageChangedEventArgs>)Delegate.Remove(
                    _activePageChanged,
                    value
                    );
            }
        }

        public event EventHandler<BeforeActivePageChangeEventArgs> BeforeActivePageChange
        {
            add
            {
                _beforeActivePageChange = (EventHandler<BeforeActivePageChangeEventArgs>)Delegate.Combine(
                        _beforeActivePageChange,
                        value
                    );
            }
            remove
            {
                _beforeActivePageChange = (EventHandler<BeforeActivePageChangeEventArgs>)Delegate.Remove(
                    _beforeActivePageChange,
                    value
                    );
            }
        }

        /// <summary>
        /// The home page is created and keyed here, and the active key starts on it, so a new
        /// controller reports the home page as active.
        /// </summary>
        public PageController()
            :base(NAME,_empty)
        {
            //Setup Home Page
            _homePage = new HomePage();
            _homePage.Caption = "Home Page";
            _homePage.Image = HomePageImages.Icon;
            _homePage.Key = HOME_PAGE_KEY;
            // The home list takes its icons from this image list, keyed by page key; each image is
            // resized to 48 by 48 at 32-bit depth.
            _homePage.ContentListView.LargeImageList = new ImageList();
            _homePage.ContentListView.LargeImageList.ColorDepth = ColorDepth.Depth32Bit;
            _homePage.ContentListView.LargeImageList.ImageSize = new Size(PAGE_ICON_SIZE, PAGE_ICON_SIZE);

            _activePageKey = HOME_PAGE_KEY;
        }

        public HomePage HomePage
        {
            get { return _homePage; }
        }

        public IList<Page> AllPages
        {
            get
            {
                // Builds a new list on each call, with the registered pages first and the home
                // page last; changing the list does not affect the controller.
                IList<Page> allPages = new List<Page>(_pages.Values);
                allPages.Add(_homePage);
                return allPages;
            }
        }

        public string ActivePageKey
        {
            get
            {
                return _activePageKey;
            }
            set
            {
                // Setting the key that is already active does nothing. Any other key must be the
                // home key or a registered one, or an ArgumentException is thrown. For example,
                // with the home page active, setting a registered key "A" switches to it, while an
                // unregistered "B" throws.
                ArgumentValidator.ValidateNotNullAndEmpty(value, "ActivePageKey");
                if (value != _activePageKey && (_pages.ContainsKey(value) || value==HOME_PAGE_KEY))
                {
                    Page previousActivePage = GetPage(_activePageKey);
                    Page newActivePage = GetPage(value);
                    _log.DebugFormat("Trying To Change Active Page From {0} To {1}",_activePageKey,value);

                    BeforeActivePageChangeEventArgs beforeActivePageChangeArgs =
                        new BeforeActivePageChangeEventArgs(previousActivePage, newActivePage);
                    // All BeforeActivePageChange handlers share one args object, and the cancel
                    // flag is read only after they have all run; a cancel leaves the key, the
                    // visibility and ActivePageChanged untouched.
                    OnBeforeActivePageChange(beforeActivePageChangeArgs);

                    if (beforeActivePageChangeArgs.CancelActivePageChange)
                    {
                        _log.DebugFormat("Cancelled Active Page From {0} To {1}", previousActivePage.Caption,newActivePage.Caption);
                        return;
                    }
                   

                    _log.Debug("Active Page Changed Confirmed");
                    _log.DebugFormat("Active Page Changed Confirmed From {0} To {1}", previousActivePage.Caption, newActivePage.Caption);

                    // The key is stored and the content visibility swapped before
                    // ActivePageChanged fires, so handlers reading ActivePageKey already see the
                    // new page.
                    _activePageKey = value;
                    previousActivePage.ContentControl.Visible = false;
                    newActivePage.ContentControl.Visible = true;
                    OnActivePageChanged(new ActivePageChangedEventArgs(previousActivePage, newActivePage));

                    _log.DebugFormat("Successfully Changed To Active Page {0} From {1}", previousActivePage.Caption,newActivePage.Caption);
                }
                else if(value!=_activePageKey)
                {
                    // Reached only for a different key that is neither registered nor the home
                    // key.
                    throw new ArgumentException(value + "  Is Not An Available Page/Module Key");
                }
            }
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            // In Windows Forms, setting Anchor after Dock resets Dock to None, so the home panel
            // ends up anchored on all sides, filling PagePanel below a 15-pixel gap at the top.
            // Its size is taken from PagePanel as it is at this point.
            _homePage.ContentControl.Dock = DockStyle.Bottom;
            _homePage.ContentControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _homePage.ContentControl.Width = view.Sidebar.PagePanel.Width;
            _homePage.ContentControl.Height = view.Sidebar.PagePanel.Height - 15;
            _homePage.ContentControl.Top = 15;
            view.Sidebar.PagePanel.Controls.Add(_homePage.ContentControl);
        }

        public bool AddPage(Page page)
        {
            // When called off the UI thread, the call is run again on the sidebar's thread through
            // Invoke, which blocks until it finishes and passes back its bool result.
            if (View.Sidebar.InvokeRequired)
            {
                return (bool)View.Sidebar.Invoke(new AddPageDelegate(AddPage), new object[] { page });
            }
            else
            {
                ArgumentValidator.ValidateNotNull(page, "page");
                ArgumentValidator.ValidateNotNull(page.Image, "page.Icon");
                ArgumentValidator.ValidateNotNull(page.ContentControl, "page.ContentControl");
                ArgumentValidator.ValidateNotNullAndEmpty(page.Key, "page.Key");
                ArgumentValidator.ValidateNotNullAndEmpty(page.Caption, "page.Caption");

                // A duplicate key or the home key returns false without touching the page, the
                // list or the panel.
                if (!_pages.ContainsKey(page.Key) && page.Key != HOME_PAGE_KEY)
                {
                    _pages[page.Key] = page;

                    // The image and the list item both use page.Key: the image as its key, the
                    // item as its Name and ImageKey. HomePage reports clicks by the item's Name,
                    // and RemovePage later removes both by that key.
                    _homePage.ContentListView.LargeImageList.Images.Add(page.Key, page.Image);
                    ListView.ListViewItemCollection listViewItems = _homePage.ContentListView.Items;
                    ListViewItem homeListViewitem = new ListViewItem();
                    homeListViewitem.Name = page.Key;
                    homeListViewitem.Text = page.Caption;
                    // A null description gives an empty tooltip.
                    homeListViewitem.ToolTipText = page.Description??String.Empty;
                    homeListViewitem.ImageKey = page.Key;
                    listViewItems.Add(homeListViewitem);


                    // New pages start hidden; ActivePageKey shows them when they are selected.
                    page.ContentControl.Visible = false;
                    View.Sidebar.PagePanel.Controls.Add(page.ContentControl);

                    return true;
                }
                return false;
            }
        }

        public delegate bool AddPageDelegate(Page page);

        /// <summary>
        /// Registers a page with no item in the home list, so it can only be reached by setting
        /// ActivePageKey. Image and Caption are not checked, and unlike AddPage it does its work on
        /// the calling thread.
        /// </summary>
        public bool AddNoIconPage(Page page)
        {
            ArgumentValidator.ValidateNotNull(page, "page");
            ArgumentValidator.ValidateNotNull(page.ContentControl, "page.ContentControl");
            ArgumentValidator.ValidateNotNullAndEmpty(page.Key, "page.Key");

            if (!_pages.ContainsKey(page.Key) && page.Key != HOME_PAGE_KEY)
            {
                _pages[page.Key] = page;
                page.ContentControl.Visible = false;
                View.Sidebar.PagePanel.Controls.Add(page.ContentControl);
                return true;
            }
            return false;
        }

        public bool RemovePage(string key)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(key, "key");
            if (key == HOME_PAGE_KEY)
            {
                return false;
            }
            // The page is fetched before removal so its content control can still be hidden below;
            // an unknown key returns false with no other change.
            Page page = GetPage(key);
            bool removed = _pages.Remove(key);
            if (removed)
            {
                // Removing the active page falls back to the home page directly, swapping
                // visibility without raising BeforeActivePageChange or ActivePageChanged.
                if (key == _activePageKey)
                {
                    _activePageKey = HOME_PAGE_KEY;
                    page.ContentControl.Visible = false;
                    _homePage.ContentControl.Visible = true;
                }
                // Runs even for pages added with AddNoIconPage, which have no list item or image
                // under that key.
                RemovePageFromListViewForStopThread(key);
            }
            return removed;


        }

        /// <summary>
        /// Takes object so it fits ParameterizedThreadStart for BeginInvoke. Off the UI thread it
        /// queues itself on the sidebar's thread and returns at once, so RemovePage may return
        /// before the list item is gone.
        /// </summary>
        private void RemovePageFromListViewForStopThread(object oKey)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new ParameterizedThreadStart(RemovePageFromListViewForStopThread), oKey);
                return;
            }

            // Exceptions from either removal are caught and dropped, so list cleanup never changes
            // RemovePage's result.
            try
            {
                _homePage.ContentListView.Items.RemoveByKey((string)oKey);
                _homePage.ContentListView.LargeImageList.Images.RemoveByKey((string)oKey);
            }
            catch{}
        }


        /// <summary>
        /// Returns the home page for HOME_PAGE_KEY, the registered page for any other known key,
        /// and null for an unknown key.
        /// </summary>
        public Page GetPage(string key)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(key, "key");
            if (key == HOME_PAGE_KEY)
            {
                return _homePage;
            }

            if (_pages.ContainsKey(key))
            {
                return _pages[key];
            }
            return null;
        }

        public bool ContainsPage(string key)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(key, "key");
            return _pages.ContainsKey(key) || key == HOME_PAGE_KEY;
        }

        protected virtual void OnActivePageChanged(ActivePageChangedEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            // Handlers run in subscription order on the thread that set ActivePageKey.
            if (_activePageChanged != null)
            {
                _activePageChanged(this, e);
            }
        }

        protected virtual void OnBeforeActivePageChange(BeforeActivePageChangeEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (_beforeActivePageChange != null)
            {
                _beforeActivePageChange(this, e);
            }
        }
    }
}
