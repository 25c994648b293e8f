using System;
using System.Collections.Generic;
using System.IO;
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
    /// This controller controls the closure of the Sidebar when the user 
    /// chooses to close it from the Sidebar or SystemTray.
    /// </summary>
    public class ClosureController : BaseController
    {
        #region Fields

        /// <summary>
        /// The name of this controller.
        /// </summary>
        public const string NAME = "ClosureController";

        /// <summary>
        /// This controller does not depend on any other controller.
        /// </summary>
        private static readonly string[] _requiredControllers = new string[0];

        /// <summary>
        /// The question shown to the user before the application is closed.
        /// </summary>
        private static readonly string _closePrompt = string.Concat(
            "The sidebar will be closed.", Environment.NewLine, "Do you want to continue?");

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ClosureController));

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClosureController"/> class.
        /// </summary>
        public ClosureController()
            : base(ControllerRegistry.Names.ClosureController, _requiredControllers)
        {
            // do nothing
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

            // wire event handlers to intercept FormClosing event on the two windows within the sidebar form
            view.SidebarSliver.FormClosing += View_SidebarSliver_FormClosing;
            // Handlers are added once per Init; Dispose removes the same four, so Init must not
            // run twice without a Dispose between.
            view.Sidebar.FormClosing += View_Sidebar_FormClosing;

            // Wire up event handlers for the exit menu items
            view.SystemTrayItems.QuitMenuItem.Click += MenuQuit_Click;
            view.Sidebar.MenuItems.QuitToolStripMenuItem.Click += MenuQuit_Click;
        }

        /// <summary>
        /// <para>Overrides BaseController.Dispose.</para>
        /// </summary>
        /// <see cref="IController.Dispose"/>
        public override void Dispose()
        {
            // Guarding on Disposed keeps a second Dispose from unwiring against a View that may
            // already be released.
            if (!Disposed)
            {
                // Unwire all event handlers
                View.SidebarSliver.FormClosing -= View_SidebarSliver_FormClosing;
                View.Sidebar.FormClosing -= View_Sidebar_FormClosing;
                View.SystemTrayItems.QuitMenuItem.Click -= MenuQuit_Click;
                View.Sidebar.MenuItems.QuitToolStripMenuItem.Click -= MenuQuit_Click;
            }

            // Runs even when already disposed, so the base class must tolerate repeated calls.
            base.Dispose();
        }

        /// <summary>
        /// Closes the sidebar.
        /// </summary>
        public void CloseWithoutPrompt()
        {
            // unwire event handler
            View.SidebarSliver.FormClosing -= View_SidebarSliver_FormClosing;

            // close the form now
            View.SidebarSliver.Close();
        }

        /// <summary>
        /// Asks subscribers and then the user whether the sidebar sliver may be closed.
        /// </summary>
        private void View_SidebarSliver_FormClosing(object sender, FormClosingEventArgs e)
        {
            _log.DebugFormat("Sidebar sliver closing: CloseReason={0}, InvokeRequired={1}", e.CloseReason, View.Sidebar.InvokeRequired);

            // Only user-initiated closes (and CloseReason.None, which Close() called from code
            // produces) are vetoed or prompted; shutdown, task-manager and owner closes pass
            // through without a dialog.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                // give subscribers the chance to decide about the closure
                ApplicationClosingEventArgs args = new ApplicationClosingEventArgs();
                // Subscribers run synchronously on the closing thread before any dialog is shown,
                // so they may set Intercept and Cancel on the shared args.
                OnApplicationClosing(args);
                // When a subscriber sets Intercept, its Cancel value is final and the user is
                // never asked. If no subscriber intercepts, the prompt decides.
                if (args.Intercept)
                {
                    // Intercept with Cancel left false closes the sliver without a prompt.
                    e.Cancel = args.Cancel;
                    return;
                }

                // otherwise ask the user
                e.Cancel = MessageBox.Show(View.SidebarSliver, _closePrompt, "Close Sidebar",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Routes the closure of the sidebar window through the sidebar sliver.
        /// </summary>
        private void View_Sidebar_FormClosing(object sender, FormClosingEventArgs e)
        {
            _log.DebugFormat("Sidebar closing: CloseReason={0}, InvokeRequired={1}", e.CloseReason, View.Sidebar.InvokeRequired);

            // A user close of the sidebar window is always cancelled here, and the sliver is
            // closed instead so its handler can prompt or defer to subscribers. The sidebar window
            // therefore never closes on its own through this path.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                // the sliver decides whether the application closes
                e.Cancel = true;
            }
            else
            {
                // closed by the system, so don't prompt
                View.SidebarSliver.FormClosing -= View_SidebarSliver_FormClosing;
            }

            // Runs in both branches. For a system close the sliver handler was unwired just above,
            // so the sliver closes with no prompt and no ApplicationClosing event.
            View.SidebarSliver.Close();
        }

        /// <summary>
        /// Quit menu item click handler.
        /// </summary>
        private void MenuQuit_Click(object sender, EventArgs e)
        {
            // Both quit menu items close the sliver, so they reach the same confirmation as a user
            // close.
            View.SidebarSliver.Close();
        }

        #endregion Methods

        #region Events

        /// <summary>
        /// The event raised just before the application is closed, allowing subscribers to cancel the closure.
        /// </summary>
        public event EventHandler<ApplicationClosingEventArgs> ApplicationClosing;

        /// <summary>
        /// Raises the <see cref="ApplicationClosing"/> event.
        /// </summary>
        /// <param name="e">The event to raise.</param>
        protected virtual void OnApplicationClosing(ApplicationClosingEventArgs e)
        {
            // A null args object is rejected before any subscriber runs.
            ArgumentValidator.ValidateNotNull(e, "e"); if (ApplicationClosing != null) { ApplicationClosing(this, e); }
        }

        #endregion Events
    }
}

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The type of <see cref="IComparer{T}"/> which sorts <see cref="ContactViewItem"/> entries primarily
    /// by their element id (stored in their path).
    /// </summary>
    public class ContactViewItemComparer : IComparer<ContactViewItem>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactViewItemComparer"/> class.
        /// </summary>
        public ContactViewItemComparer()
        {
            // do nothing
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an integer indicating the sort relationship between
        /// two <see cref="ContactViewItem"/>.
        /// </summary>
        /// <param name="x"><see cref="ContactViewItem"/> object #1 to compare to.</param>
        /// <param name="y"><see cref="ContactViewItem"/>object #2 to compare to.</param>
        /// <returns>An <see cref="int"/> to indicate whether a is greater than,
        /// less than, or equal to b.</returns>
        public int Compare(ContactViewItem x, ContactViewItem y)
        {
            // Any failure, such as a non-numeric, null or overflowing Path or a null
            // DataStoreItem, drops back to the name ordering for this pair only. Mixing numeric
            // and non-numeric paths can therefore give an inconsistent order.
            try
            {
                // try to convert "path" for the two to integers
                // and sort based on those integers
                int elementId1 = int.Parse(x.DataStoreItem.Path);
                // Paths are negated after comparison, so ids sort descending: paths "7" and "3"
                // give rank -1, putting 7 first.
                int elementId2 = int.Parse(y.DataStoreItem.Path);

                // the default IComparer<>.Compare() implementation for int returns
                // negative when less than, positive when greater than, so reverse
                // it for descending order
                int rank = -elementId1.CompareTo(elementId2);

                // if they have equal ranks, break the tie with their default compare
                return (rank == 0) ? x.CompareTo(y) : rank;
            }
            catch
            {
                // if that fails, sort them by their names
                return new BaseSectionViewItemComparer<ContactViewItem>().Compare(x, y);
            }
        }

        #endregion
    }
}
