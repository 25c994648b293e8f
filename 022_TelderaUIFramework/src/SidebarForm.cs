/*
 * Builds a borderless, always-on-top window 300 px wide that covers the full height of the primary
 * screen's working area at its right edge. Three top-docked panels stack the menu bar (with the
 * minimize label), the bread crumb strip and the page panel; the tab control fills the rest. The
 * panels, label and tab control are exposed for other code to fill and wire up. WndProc tracks the
 * system move/size loop in IsMoving, and ContainsMousePosition hit-tests any control against the
 * pointer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// The sidebar window: on top the menu bar (File, Help) with the minimize label, then the
	/// bread crumb panel, the page panel (home page and module pages) and the tab control.
	/// </summary>
	public class SidebarForm : Form
	{
		public const int SIDEBAR_WIDTH = 300;
		public const int PAGE_PANEL_HEIGHT = 260;

		private const int WM_ENTERSIZEMOVE = 0x0231;
		private const int WM_EXITSIZEMOVE = 0x0232;

		private readonly Panel topPanel = new Panel();
		private readonly MenuStrip mainMenuStrip = new MenuStrip();
		private readonly ToolStripMenuItem fileToolStripMenuItem = new ToolStripMenuItem("File");
		private readonly ToolStripMenuItem helpToolStripMenuItem = new ToolStripMenuItem("Help");
		private readonly Label minimizeLabel = new Label();
		private readonly Panel breadCrumbPanel = new Panel();
		private readonly Panel pagePanel = new Panel();
		private readonly CustomDrawTabControl tabControl = new CustomDrawTabControl();
		private readonly SidebarMenuItems menuItems;
		private bool isMoving;

		public SidebarForm()
		{
			this.SuspendLayout();

			this.fileToolStripMenuItem.ForeColor = Color.White;
			this.helpToolStripMenuItem.ForeColor = Color.White;
			this.mainMenuStrip.BackColor = Colors.Sidebar.Top;
			this.mainMenuStrip.Dock = DockStyle.Fill;
			this.mainMenuStrip.Items.AddRange(new ToolStripItem[] { this.fileToolStripMenuItem, this.helpToolStripMenuItem });
			// Built only after both top-level items are in the strip, and handed the same
			// instances the strip holds.
			this.menuItems = new SidebarMenuItems(this.mainMenuStrip, this.fileToolStripMenuItem, this.helpToolStripMenuItem);

			this.minimizeLabel.Dock = DockStyle.Right;
			this.minimizeLabel.Width = 24;
			this.minimizeLabel.Text = "»";
			this.minimizeLabel.ForeColor = Color.White;
			this.minimizeLabel.BackColor = Colors.Sidebar.Top;
			this.minimizeLabel.TextAlign = ContentAlignment.MiddleCenter;
			this.minimizeLabel.Cursor = Cursors.Hand;

			this.topPanel.Dock = DockStyle.Top;
			this.topPanel.Height = 24;
			this.topPanel.BackColor = Colors.Sidebar.Top;
			this.topPanel.Controls.Add(this.mainMenuStrip);
			// Added after the Fill-docked strip, so it takes its 24 px at the right edge first and
			// the strip fills the remaining width.
			this.topPanel.Controls.Add(this.minimizeLabel);

			this.breadCrumbPanel.Dock = DockStyle.Top;
			this.breadCrumbPanel.Height = 20;
			this.breadCrumbPanel.BackColor = Colors.White;

			this.pagePanel.Dock = DockStyle.Top;
			this.pagePanel.Height = PAGE_PANEL_HEIGHT;
			this.pagePanel.BackColor = Colors.White;

			this.tabControl.Dock = DockStyle.Fill;

			// docked controls are laid out from the last added one
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.pagePanel);
			this.Controls.Add(this.breadCrumbPanel);
			// Resulting vertical layout: top panel 0–24, bread crumb 24–44, page panel 44–304, and
			// the tab control from 304 to the bottom.
			this.Controls.Add(this.topPanel);
			this.MainMenuStrip = this.mainMenuStrip;

			this.ContextMenu = new ContextMenu();
			this.BackColor = Colors.White;
			this.FormBorderStyle = FormBorderStyle.None;
			this.Icon = GeneralResources.Teldera;
			this.ShowInTaskbar = false;
			// Manual start position keeps the Bounds set below instead of letting Windows choose a
			// location.
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Teldera";
			this.TopMost = true;

			// Working area, not screen bounds, so the taskbar is not covered.
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			// Example: a working area of 0–1920 by 0–1040 gives x = 1620, y = 0, width 300 and
			// height 1040.
			this.Bounds = new Rectangle(area.Right - SIDEBAR_WIDTH, area.Top, SIDEBAR_WIDTH, area.Height);

			this.ResumeLayout(false);
		}

		public SidebarMenuItems MenuItems
		{
			get { return this.menuItems; }
		}

		/// <summary>Holds the home page and the pages of the modules.</summary>
		public Panel PagePanel
		{
			get { return this.pagePanel; }
		}

		public Panel BreadCrumbPanel
		{
			get { return this.breadCrumbPanel; }
		}

		public Label MinimizeLabel
		{
			get { return this.minimizeLabel; }
		}

		public CustomDrawTabControl TabControl
		{
			get { return this.tabControl; }
		}

		/// <summary>True while the user moves or sizes the window.</summary>
		public bool IsMoving
		{
			get { return this.isMoving; }
		}

		/// <summary>Whether the mouse pointer is over the visible area of control.</summary>
		public static bool ContainsMousePosition(Control control)
		{
			// A null or disposed control counts as not under the pointer rather than making
			// RectangleToScreen fail.
			if (control == null || control.IsDisposed)
			{
				return false;
			}

			// Both rectangles are in screen coordinates, since Control.MousePosition is
			// screen-based. Only the client area is tested, so a border or title bar does not
			// count.
			return control.RectangleToScreen(control.ClientRectangle).Contains(Control.MousePosition);
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				// Windows sends this message when its modal move/size loop starts and the exit
				// message when the loop ends, so the flag covers the whole drag.
				case WM_ENTERSIZEMOVE:
					this.isMoving = true;
					break;
				case WM_EXITSIZEMOVE:
					this.isMoving = false;
					break;
			}

			// The flag is only observed; every message still gets default handling.
			base.WndProc(ref m);
		}
	}
}
