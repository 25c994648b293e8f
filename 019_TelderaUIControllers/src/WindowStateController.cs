using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Shows, hides and places the sidebar from the sidebar model: IsExpanded shows or hides the
    /// sidebar window and sets the sliver's width, IsDocked and DockEdge place both windows on a
    /// screen edge. File > Dock Sidebar docks and undocks the sidebar. Nothing is shown before the
    /// sliver, the main form, has been shown.
    /// </summary>
    public class WindowStateController : BaseController
    {
        public const string NAME = "WindowStateController";

        private static readonly string[] DEPENDENCIES = new string[] { };

        private static readonly ILog LOG = LogManager.GetLogger(typeof(WindowStateController));

        private bool sliverShown;

        public WindowStateController() : base(NAME, DEPENDENCIES)
        {
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            this.Model.Sidebar.IsExpandedChanged += this.SidebarModel_Changed;
            this.Model.Sidebar.IsDockedChanged += this.SidebarModel_IsDockedChanged;
            this.Model.Sidebar.DockEdgeChanged += this.SidebarModel_Changed;
            this.Model.Sidebar.DataInitialized += this.SidebarModel_Changed;
            this.View.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Click += this.DockSidebarToolStripMenuItem_Click;
            this.View.SidebarSliver.Shown += this.SidebarSliver_Shown;
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                this.Model.Sidebar.IsExpandedChanged -= this.SidebarModel_Changed;
                this.Model.Sidebar.IsDockedChanged -= this.SidebarModel_IsDockedChanged;
                this.Model.Sidebar.DockEdgeChanged -= this.SidebarModel_Changed;
                this.Model.Sidebar.DataInitialized -= this.SidebarModel_Changed;
                this.View.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Click -= this.DockSidebarToolStripMenuItem_Click;
                this.View.SidebarSliver.Shown -= this.SidebarSliver_Shown;
            }

            base.Dispose();
        }

        /// <summary>
        /// Places the sliver and the sidebar as the model says.
        /// </summary>
        public void ApplyWindowState()
        {
            if (this.View.Sidebar.InvokeRequired)
            {
                this.View.Sidebar.BeginInvoke(new MethodInvoker(this.ApplyWindowState));
                return;
            }

            SidebarModel sidebarModel = this.Model.Sidebar;
            this.View.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Checked = sidebarModel.IsDocked;

            if (!this.sliverShown)
            {
                return;
            }

            LOG.DebugFormat("Window state: expanded={0}, docked={1}, edge={2}", sidebarModel.IsExpanded, sidebarModel.IsDocked, sidebarModel.DockEdge);

            SidebarSliverForm sliver = this.View.SidebarSliver;
            if (sidebarModel.IsDocked && sidebarModel.DockEdge != null)
            {
                // The sliver is an application bar on the edge: narrow while the sidebar shows
                // beside it, wider while the sidebar is collapsed into it.
                ApplicationBarEdge edge = sidebarModel.DockEdge.Value;
                int sliverWidth = sidebarModel.IsExpanded ? SidebarSliverForm.EXPANDED_WIDTH : SidebarSliverForm.MINIMIZED_WIDTH;
                sliver.IsRegistered = true;
                sliver.ScreenEdge = edge;
                sliver.ApplicationBarBounds = new Rectangle(0, 0, sliverWidth, 0);
                Rectangle sliverBounds = sliver.ApplicationBarBounds;
                if (sliverBounds.Height > 0)
                {
                    sliver.Bounds = sliverBounds;
                }

                Form sidebar = this.View.Sidebar;
                int left = edge == ApplicationBarEdge.Left ? sliver.Bounds.Right : sliver.Bounds.Left - sidebar.Width;
                sidebar.WindowState = FormWindowState.Normal;
                sidebar.Bounds = new Rectangle(left, sliver.Bounds.Top, sidebar.Width, sliver.Bounds.Height);
            }
            else
            {
                sliver.IsRegistered = false;
            }

            if (sidebarModel.IsExpanded || !sidebarModel.IsDocked)
            {
                if (!this.View.Sidebar.Visible)
                {
                    this.View.Sidebar.Show();
                }
            }
            else if (this.View.Sidebar.Visible)
            {
                this.View.Sidebar.Hide();
            }
        }

        private void SidebarSliver_Shown(object sender, EventArgs e)
        {
            this.sliverShown = true;
            this.ApplyWindowState();
        }

        private void SidebarModel_Changed(object sender, EventArgs e)
        {
            this.ApplyWindowState();
        }

        private void SidebarModel_IsDockedChanged(object sender, EventArgs e)
        {
            // A docked sidebar has an edge (the right one unless another was chosen); an undocked
            // one has none, which the other controllers read as floating.
            if (this.Model.Sidebar.IsDocked)
            {
                if (this.Model.Sidebar.DockEdge == null)
                {
                    this.Model.Sidebar.DockEdge = ApplicationBarEdge.Right;
                }
            }
            else
            {
                this.Model.Sidebar.DockEdge = null;
                this.Model.Sidebar.IsExpanded = true;
            }

            this.ApplyWindowState();
        }

        private void DockSidebarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Model.Sidebar.IsDocked = !this.Model.Sidebar.IsDocked;
        }
    }
}
