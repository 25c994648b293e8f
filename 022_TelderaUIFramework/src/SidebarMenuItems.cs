using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.UI.Framework;
using Teldera.UI.Controls;
using Teldera.Utility;
using Teldera.UI.Resources;
using System.Drawing;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Provides a menu tailored for the main sidebar application facility
	/// </summary>
	public class SidebarMenuItems
	{
		/// <summary>
		/// Menu strip of the application
		/// </summary>
		private readonly MenuStrip mainMenuStrip;

		/// <summary>
		/// "File" menu item of the menu strip
		/// </summary>
		private readonly ToolStripMenuItem fileToolStripMenuItem;

		/// <summary>
		/// "Help" menu item of the menu strip
		/// </summary>
		private readonly ToolStripMenuItem helpToolStripMenuItem;

		/// <summary>
		/// "Options..." menu item
		/// </summary>
		private readonly ToolStripMenuItem optionsToolStripMenuItem = new ToolStripMenuItem("Options...");

		/// <summary>
		/// "Dock Sidebar" menu item
		/// </summary>
		private readonly ToolStripMenuItem dockSidebarToolStripMenuItem = new ToolStripMenuItem("Dock Sidebar");

		/// <summary>
		/// "Minimize Sidebar" menu item
		/// </summary>
		private readonly ToolStripMenuItem minimizeSidebarToolStripMenuItem = new ToolStripMenuItem("Minimize Sidebar");

		/// <summary>
		/// "Invite people..." menu item
		/// </summary>
		private readonly ToolStripMenuItem invitePeopleToolStripMenuItem = new ToolStripMenuItem("Invite people...");

		/// <summary>
		/// "Quit" menu item
		/// </summary>
		private readonly ToolStripMenuItem quitToolStripMenuItem = new ToolStripMenuItem("Quit");

		/// <summary>
		/// "Auto-Start Teldera" menu item
		/// </summary>
		private readonly ToolStripMenuItem autoStartTelderaMenuItem = new ToolStripMenuItem("Auto-Start Teldera");

		/// <summary>
		/// "Send log" menu item
		/// </summary>
		private readonly ToolStripMenuItem sendLogToolStripMenuItem = new ToolStripMenuItem("Send log");

		/// <summary>
		/// "Forums" menu item
		/// </summary>
		private readonly ToolStripMenuItem forumsToolStripMenuItem = new ToolStripMenuItem("Forums");

		/// <summary>
		/// "Check for Updates..." menu item
		/// </summary>
		private readonly ToolStripMenuItem checkUpdatesToolStripMenuItem = new ToolStripMenuItem("Check for Updates...");

		/// <summary>
		/// "License Info..." menu item
		/// </summary>
		private readonly ToolStripMenuItem licenseInfoToolStripMenuItem = new ToolStripMenuItem("License Info...");

		/// <summary>
		/// "About Teldera" menu item
		/// </summary>
		private readonly ToolStripMenuItem aboutTelderaToolStripMenuItem = new ToolStripMenuItem("About Teldera");

		/// <summary>
		/// Context menu strip for the "File" menu item
		/// </summary>
		private readonly EnhancedContextMenuStrip fileContextMenuStrip = new EnhancedContextMenuStrip();

		/// <summary>
		/// Context menu strip for the "Help" menu item
		/// </summary>
		private readonly EnhancedContextMenuStrip helpContextMenuStrip = new EnhancedContextMenuStrip();

		/// <summary>
		/// Instantiates a new listing of menu items
		/// </summary>
		/// <param name="mainMenuStrip">Menu strip of the sidebar application</param>
		/// <param name="fileToolStripMenuItem">"File" menu item of the provided menu strip</param>
		/// <param name="helpToolStripMenuItem">"Help" tool strip menu item of the provided menu strip</param>
		public SidebarMenuItems(MenuStrip mainMenuStrip, ToolStripMenuItem fileToolStripMenuItem,
			ToolStripMenuItem helpToolStripMenuItem)
		{
			// Fail fast on a missing strip or menu item, so the drop-down wiring below never runs
			// against null.
			ArgumentValidator.ValidateNotNull(mainMenuStrip, "mainMenuStrip");
			ArgumentValidator.ValidateNotNull(fileToolStripMenuItem, "fileToolStripMenuItem");
			ArgumentValidator.ValidateNotNull(helpToolStripMenuItem, "helpToolStripMenuItem");

			// Only the File and Help items come from the caller. Every entry beneath them is
			// created and owned by this class.
			this.mainMenuStrip = mainMenuStrip;
			this.fileToolStripMenuItem = fileToolStripMenuItem;
			this.helpToolStripMenuItem = helpToolStripMenuItem;

			// Attach the drop-downs before filling them. Items added later still appear, because
			// the strip is the item's drop-down by reference.
			this.AttachContextMenuStrip(fileToolStripMenuItem, this.fileContextMenuStrip);
			this.AttachContextMenuStrip(helpToolStripMenuItem, this.helpContextMenuStrip);

			// The order here is the order shown in the File menu. Separators are created inline
			// and not kept, so they can only be reached through Items.
			this.fileContextMenuStrip.Items.AddRange(new ToolStripItem[] {
				this.optionsToolStripMenuItem,
				this.dockSidebarToolStripMenuItem,
				this.minimizeSidebarToolStripMenuItem,
				new ToolStripSeparator(),
				this.invitePeopleToolStripMenuItem,
				new ToolStripSeparator(),
				this.autoStartTelderaMenuItem,
				new ToolStripSeparator(),
				this.quitToolStripMenuItem
			});
			// Help menu order. As with File, the separators are anonymous and have no accessor.
			this.helpContextMenuStrip.Items.AddRange(new ToolStripItem[] {
				this.sendLogToolStripMenuItem,
				this.forumsToolStripMenuItem,
				new ToolStripSeparator(),
				this.checkUpdatesToolStripMenuItem,
				new ToolStripSeparator(),
				this.licenseInfoToolStripMenuItem,
				this.aboutTelderaToolStripMenuItem
			});
		}

		/// <summary>
		/// "Options..." menu item
		/// </summary>
		public ToolStripMenuItem OptionsToolStripMenuItem
		{
			get { return this.optionsToolStripMenuItem; }
		}

		/// <summary>
		/// "Dock Sidebar" menu item
		/// </summary>
		public ToolStripMenuItem DockSidebarToolStripMenuItem
		{
			get { return this.dockSidebarToolStripMenuItem; }
		}

		/// <summary>
		/// "Minimize Sidebar" menu item
		/// </summary>
		public ToolStripMenuItem MinimizeSidebarToolStripMenuItem
		{
			get { return this.minimizeSidebarToolStripMenuItem; }
		}

		/// <summary>
		/// "Invite people..." menu item
		/// </summary>
		public ToolStripMenuItem InvitePeopleToolStripMenuItem
		{
			get { return this.invitePeopleToolStripMenuItem; }
		}

		/// <summary>
		/// "Quit" menu item
		/// </summary>
		public ToolStripMenuItem QuitToolStripMenuItem
		{
			get { return this.quitToolStripMenuItem; }
		}

		/// <summary>
		/// "Send log" menu item
		/// </summary>
		public ToolStripMenuItem SendLogToolStripMenuItem
		{
			get { return this.sendLogToolStripMenuItem; }
		}

		/// <summary>
		/// "Forums" menu item
		/// </summary>
		public ToolStripMenuItem ForumsToolStripMenuItem
		{
			get { return this.forumsToolStripMenuItem; }
		}

		/// <summary>
		/// "Check for Updates..." menu item
		/// </summary>
		public ToolStripMenuItem CheckUpdatesToolStripMenuItem
		{
			get { return this.checkUpdatesToolStripMenuItem; }
		}

		/// <summary>
		/// "License Info" menu item
		/// </summary>
		public ToolStripMenuItem LicenseInfoToolStripMenuItem
		{
			get { return this.licenseInfoToolStripMenuItem; }
		}

		/// <summary>
		/// "About Teldera" menu item
		/// </summary>
		public ToolStripMenuItem AboutTelderaToolStripMenuItem
		{
			get { return this.aboutTelderaToolStripMenuItem; }
		}

		/// <summary>
		/// "File" menu item
		/// </summary>
		public ToolStripMenuItem FileToolStripMenuItem
		{
			get { return this.fileToolStripMenuItem; }
		}

		/// <summary>
		/// "Help" menu item
		/// </summary>
		public ToolStripMenuItem HelpToolStripMenuItem
		{
			get { return this.helpToolStripMenuItem; }
		}

		/// <summary>
		/// Context menu strip of the "File" menu item
		/// </summary>
		public EnhancedContextMenuStrip FileContextMenuStrip
		{
			get { return this.fileContextMenuStrip; }
		}

		/// <summary>
		/// Context menu strip of the "Help" menu item
		/// </summary>
		public EnhancedContextMenuStrip HelpContextMenuStrip
		{
			get { return this.helpContextMenuStrip; }
		}

		/// <summary>
		/// Menu strip
		/// </summary>
		public MenuStrip MainMenu
		{
			get { return this.mainMenuStrip; }
		}

		/// <summary>
		/// "Auto-Start Teldera" menu item
		/// </summary>
		public ToolStripMenuItem AutoStartTelderaMenuItem
		{
			get { return this.autoStartTelderaMenuItem; }
		}

		/// <summary>
		/// Attaches a given context menu strip to a tool strip menu item
		/// </summary>
		/// <param name="item">Tool strip menu item to attach a context menu strip to</param>
		/// <param name="contextMenuStrip">Context menu strip to attach to the tool strip menu item</param>
		private void AttachContextMenuStrip(ToolStripMenuItem item, EnhancedContextMenuStrip contextMenuStrip)
		{
			// Replacing DropDown makes this strip the menu's only drop-down. Any items previously
			// under the menu item are no longer shown.
			item.DropDown = contextMenuStrip;
			// Open and close handlers come in pairs. Text turns black while the drop-down is open
			// and back to white once it closes. This assumes a light drop-down on a dark menu bar.
			item.DropDownOpened += this.OnDropDownOpened;
			// The closing handler is an anonymous lambda, so it cannot be unsubscribed later.
			// Calling this method twice on the same item would stack both handlers.
			item.DropDownClosed += (sender, e) =>
			{
				ToolStripMenuItem senderItem = (ToolStripMenuItem)sender;
				// The colour is reset to white, not to the previous ForeColor. Any other colour
				// set on the item is lost after the first close.
				senderItem.ForeColor = Color.White;
			};
		}

		/// <summary>
		/// Invoked when the drop down of a menu item has been opened
		/// </summary>
		/// <param name = "sender">Menu item whose drop down has been opened</param>
		/// <param name = "e">Data associated with the event</param>
		private void OnDropDownOpened(object sender, EventArgs e)
		{
			// The cast throws if this handler is attached to anything other than a
			// ToolStripMenuItem. Only AttachContextMenuStrip subscribes it.
			ToolStripMenuItem senderItem = (ToolStripMenuItem)sender;
			senderItem.ForeColor = Color.Black;
		}
	}
}
