using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Framework;
using Teldera.UI.Controls;
using Teldera.Updater;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// A controller that handles the display of the menu strip.  The controller
    /// positions the file and help drop downs and keeps the sidebar from taking
    /// focus while one of them is open.
    /// </summary>
    public class MenuStripDisplayController : BaseController
    {
        public const string NAME = "MenuStripDisplayController";

        /// <summary>
        /// An array indicating which controllers this controller depends on.  This controller
        /// does not depend on any other controller.
        /// </summary>
        static readonly string[] CONTROLLER_DEPENDENCIES = new string[] 
        {
        };

        #region Data

        readonly Teldera.Updater.UpdateController updateController;

        #endregion

        #region CTOR

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="updateController">The update controller used to find out whether
        /// the updater is running.
        /// </param>
        public MenuStripDisplayController(Teldera.Updater.UpdateController updateController)
            : base
            (
                NAME,
                CONTROLLER_DEPENDENCIES
            )
        {
            this.updateController = updateController;
        }

        #endregion

        #region IController Implementation

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            // initializes the controller with references
            base.Init(model, view, controllers);

            // register events with the menu items
            View.Sidebar.MenuItems.FileToolStripMenuItem.DropDownOpening += FileToolStripMenuItem_DropDownOpening;
            // Both Opened and Closed go to the same handler, which works out the state again each
            // time. So it does not matter which event fires first.
            View.Sidebar.MenuItems.FileToolStripMenuItem.DropDownClosed += FileToolStripMenuItem_DropDownState_Changed;
            View.Sidebar.MenuItems.FileToolStripMenuItem.DropDownOpened += FileToolStripMenuItem_DropDownState_Changed;

            View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownOpening += HelpToolStripMenuItem_DropDownOpening;
            View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownClosed += FileToolStripMenuItem_DropDownState_Changed;
            View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownOpened += FileToolStripMenuItem_DropDownState_Changed;
            // The updater state is read each time the menu opens, so the Check Updates item
            // reflects the state at that moment.
            View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownOpened += HelpToolStripMenuItem_DropDownOpened;
        }

        public override void Dispose()
        {
            // Guards against running the unsubscribe twice. Every subscription made in Init needs
            // a matching removal here, or the menu items keep this controller alive.
            if (Disposed == false)
            {
                // deregister events with the menu items
                View.Sidebar.MenuItems.FileToolStripMenuItem.DropDownOpening -= FileToolStripMenuItem_DropDownOpening;
                View.Sidebar.MenuItems.FileToolStripMenuItem.DropDownClosed -= FileToolStripMenuItem_DropDownState_Changed;
                View.Sidebar.MenuItems.FileToolStripMenuItem.DropDownOpened -= FileToolStripMenuItem_DropDownState_Changed;

                View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownOpening -= HelpToolStripMenuItem_DropDownOpening;
                View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownClosed -= FileToolStripMenuItem_DropDownState_Changed;
                View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownOpened -= FileToolStripMenuItem_DropDownState_Changed;
                View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDownOpened -= HelpToolStripMenuItem_DropDownOpened;
            }

            // The base dispose runs even when already disposed, so the base class must tolerate
            // repeated calls.
            base.Dispose();
        }

        #endregion

        #region Event Handlers

        private void HelpToolStripMenuItem_DropDownOpened(object sender, EventArgs e)
        {
            // if the updater is running, do not allow the user to check for updates
            View.Sidebar.MenuItems.CheckUpdatesToolStripMenuItem.Enabled = !updateController.IsUpdaterRunning;
        }

        /// <summary>
        /// Shared by both menus and by both open and close. It reads the live visibility of both
        /// drop-downs, not the sender, so switching straight from one menu to the other keeps focus
        /// switching suspended.
        /// </summary>
        void FileToolStripMenuItem_DropDownState_Changed(object sender, EventArgs e)
        {
            // if either of the dropdowns are open, keep focus away from the sidebar otherwise the click will be
            // interpreted as a sidebar click which will dismiss the menu.
            if (View.Sidebar.MenuItems.FileToolStripMenuItem.DropDown.Visible ||
                View.Sidebar.MenuItems.HelpToolStripMenuItem.DropDown.Visible)
            {
                Model.SuspendAutoFocusSwitch();
            }
            else
            {
                Model.ResumeAutoFocusSwitch();
            }
        }

        void FileToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // File is the first item, so it needs no offset from the menu's left edge.
            Point location = SetLocationOfMenuStrip(0, 0);

            View.Sidebar.MenuItems.FileContextMenuStrip.LeftPos = location.X;
            View.Sidebar.MenuItems.FileContextMenuStrip.TopPos = location.Y;
        }

        void HelpToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // The Help drop-down starts where the File item ends. For example, with a File item 40
            // pixels wide, it opens 40 pixels to the right of the File drop-down.
            Point location = SetLocationOfMenuStrip(View.Sidebar.MenuItems.FileToolStripMenuItem.Width, 0);
            View.Sidebar.MenuItems.HelpContextMenuStrip.LeftPos = location.X;
            View.Sidebar.MenuItems.HelpContextMenuStrip.TopPos = location.Y;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Computes the screen location of the dropdown so that it appears directly below the
        /// main menu, shifted by the given offsets.
        /// </summary>
        private Point SetLocationOfMenuStrip(int xOffset, int yOffset)
        {
            // Places the drop-down just under the main menu, inside the sidebar padding, and
            // shifted right by xOffset. The bottom padding comes off and one more pixel, so the
            // drop-down overlaps the menu's bottom edge. The point is in sidebar client
            // coordinates and is turned into screen coordinates on return.
            Point _tempPoint = new Point(((Control)View.Sidebar).Padding.Left + View.Sidebar.MenuItems.MainMenu.Left + View.Sidebar.MenuItems.MainMenu.Padding.Left + xOffset,
                                   ((Control)View.Sidebar).Padding.Top + View.Sidebar.MenuItems.MainMenu.Bottom - View.Sidebar.MenuItems.MainMenu.Padding.Bottom - 1 + yOffset);

            return ((Control)View.Sidebar).PointToScreen(_tempPoint);
        }

        #endregion
    }
}
