/*
 * Turns the home page into a large-icon list of pages with a Modules button below it, all inside
 * one panel that serves as the page's content. Mouse and drag events on the list become page-keyed
 * events. A left click on an item raises PageClicked, and dragging over or dropping on an item
 * raises PageDragOver and PageDragDrop with that item's Name as the key. DropTargetHelper is told
 * of each drag step so the drag image follows the cursor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using Teldera.UI.Framework;
using Teldera.UI.DragDrop;
using Teldera.Utility;
using View = System.Windows.Forms.View;

namespace Teldera.UI.Controllers.PageModule
{
    //For Changing the layout of the Listview, of which will be hosted
    //inside _mainPanel. It just contains a reference to this panel.
    public class HomePage : Page
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(HomePage));
        private readonly ListView _pageListView;
        private readonly Panel _mainPanel;
        private readonly Button _modulesButton;

        public HomePage()
            : base()
        {
            // Fill docking lets the panel take its host's size; PageController.Init later resizes
            // and repositions it inside the sidebar.
            _mainPanel = new Panel();
            _mainPanel.BorderStyle = BorderStyle.None;
            _mainPanel.AutoScroll = false;
            _mainPanel.Dock = DockStyle.Fill;
            _mainPanel.BackColor = SystemColors.Control;


            _pageListView = new ListView();
            _pageListView.View = View.LargeIcon;
            _pageListView.MultiSelect = false;
            _pageListView.ShowItemToolTips = true;
            _pageListView.AllowDrop = true;
            _pageListView.BorderStyle = BorderStyle.None;
            _pageListView.Scrollable = true;

            _pageListView.Location = new Point(0, 0);
            _pageListView.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            _modulesButton = new Button();
            _modulesButton.Text = "Modules";
            _modulesButton.TextAlign = ContentAlignment.MiddleCenter;
            _modulesButton.Size = new Size(80, 23);
            // Anchored to the bottom only, so the button keeps its distance from the bottom edge
            // and, with neither side anchored, stays centred horizontally as the panel widens.
            _modulesButton.Anchor = AnchorStyles.Bottom;


            _mainPanel.Controls.Add(_modulesButton);
            _mainPanel.Controls.Add(_pageListView);

            // Sizes come from the panel's size at this point, the Panel default of 200 by 100,
            // since it is not yet hosted. That gives a list of 200 by 67 (100 - 23 - 10) and a
            // button at x = (200 - 80) / 2 = 60, y = 67 + 5 = 72. The anchors then keep these gaps
            // as the panel is resized.
            _pageListView.Width = _mainPanel.Width;
            _pageListView.Height = _mainPanel.Height - _modulesButton.Height - 10;
            _modulesButton.Location = new Point((_mainPanel.Width - _modulesButton.Width) / 2, _pageListView.Bottom + 5);

            //Event Subscription
            _pageListView.MouseClick += OnPageListViewMouseClicked;

            _pageListView.DragEnter += OnPageListViewDragEnter;
            _pageListView.DragOver += OnPageListViewDragOver;
            _pageListView.DragDrop += OnPageListViewDragDrop;
            // Clears the helper's drag image when the cursor leaves the list.
            _pageListView.DragLeave += delegate
                                           {
                                               DropTargetHelper.DragLeave(_pageListView);
                                           };
        }

        /// <summary>
        /// Always returns the panel; values assigned through the setter are discarded, so the home
        /// page's content cannot be swapped out.
        /// </summary>
        public override Control ContentControl
        {
            get
            {
                return _mainPanel;
            }
            set
            {
            }
        }

        public ListView ContentListView
        {
            get
            {
                return _pageListView;
            }
        }

        public Button ModulesButton
        {
            get
            {
                return _modulesButton;
            }
        }

        public event EventHandler<PageClickedEventArgs> PageClicked;
        public event EventHandler<PageDragOverEventArgs> PageDragOver;
        public event EventHandler<PageDragDropEventArgs> PageDragDrop;

        protected virtual void OnPageClicked(PageClickedEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            // Only left-button clicks reach subscribers; other buttons are dropped here rather
            // than in the list view handler.
            if (PageClicked != null && e.MouseEventArgs.Button == MouseButtons.Left)
            {
                PageClicked(this, e);
            }
        }

        protected virtual void OnPageDragOver(PageDragOverEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (PageDragOver != null)
            {
                PageDragOver(this, e);
            }
        }

        protected virtual void OnPageDragDrop(PageDragDropEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            if (PageDragDrop != null)
            {
                PageDragDrop(this, e);
            }
        }

        private void OnPageListViewMouseClicked(object sender, MouseEventArgs e)
        {
            // Mouse event coordinates are already relative to the list, so they go straight to
            // GetItemAt; a click on empty space finds no item and raises nothing.
            ListViewItem pageItem = _pageListView.GetItemAt(e.X, e.Y);
            if (pageItem != null)
            {
                OnPageClicked(new PageClickedEventArgs(pageItem.Name, e));
            }
        }

        private void OnPageListViewDragEnter(object sender, DragEventArgs e)
        {
            // Starts the drag image with no drop effect; the effect is settled later in
            // OnPageListViewDragOver.
            DropTargetHelper.DragEnter(_pageListView, e.Data, new Point(e.X, e.Y), DragDropEffects.None);
        }

        private void OnPageListViewDragOver(object sender, DragEventArgs e)
        {
            /// e.Effect default value is DragDropEffects.None
            Point listViewCoord = _pageListView.PointToClient(new Point(e.X, e.Y));
            // Drag coordinates are in screen space, hence the PointToClient conversion above
            // before hit-testing the list.
            ListViewItem itemUnderMouseCursor = _pageListView.GetItemAt(listViewCoord.X, listViewCoord.Y);
            if (itemUnderMouseCursor != null) ///Over a ListViewItem
            {
                // Focusing and selecting the item under the cursor highlights the target;
                // PageDragOver subscribers receive the same DragEventArgs and can set its Effect.
                _pageListView.Focus();
                itemUnderMouseCursor.Selected = true;
                OnPageDragOver(new PageDragOverEventArgs(itemUnderMouseCursor.Name, e));
            }
            else ///Over OUTSIDE a ListViewItem (most probably nothing to drop on), so set Effect to None
            {                
                if (e.Effect != DragDropEffects.None)
                {
                    DropTargetHelper.DragLeave(_pageListView);
                    DropTargetHelper.DragEnter(_pageListView, e.Data, new Point(e.X, e.Y), DragDropEffects.None);
                    //Need to reset DropTargetHelper otherwise, DragImage doesn't move correctly when dragging
                }
                e.Effect = DragDropEffects.None;
                // With no item under the cursor, the page's own Key is sent as the target key.
                // Effect is forced to None before subscribers run, and they may still change it.
                OnPageDragOver(new PageDragOverEventArgs(Key, e));
                // The helper gets the effect only after subscribers have run, so it reflects what
                // they set.
                DropTargetHelper.DragOver(new Point(e.X, e.Y), e.Effect);
            }
        }

        private void OnPageListViewDragDrop(object sender, DragEventArgs e)
        {
            Point listViewCoord = _pageListView.PointToClient(new Point(e.X, e.Y));
            ListViewItem itemUnderMouseCursor = _pageListView.GetItemAt(listViewCoord.X, listViewCoord.Y);
            if (itemUnderMouseCursor != null) ///Over a ListViewItem
            {
                _pageListView.Focus();
                itemUnderMouseCursor.Selected = true;
                // PageDragOver runs before PageDragDrop with the same DragEventArgs, so any Effect
                // a drag-over subscriber sets is already in place for drop subscribers and for
                // DropTargetHelper.Drop below.
                OnPageDragOver(new PageDragOverEventArgs(itemUnderMouseCursor.Name, e));
                OnPageDragDrop(new PageDragDropEventArgs(itemUnderMouseCursor.Name, e));

            }
            else ///Over OUTSIDE a ListViewItem (most probably nothing to drop on), set Effect to None
            {
                e.Effect = DragDropEffects.None;
            }
            // Called on every drop, including drops over empty space with Effect None, so the
            // helper always sees the final Effect.
            DropTargetHelper.Drop(e.Data, new Point(e.X, e.Y), e.Effect);

        }
    }
}
