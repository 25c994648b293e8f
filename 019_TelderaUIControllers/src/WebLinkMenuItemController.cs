/*
 * Wires two sidebar menu items to fixed web addresses. Each item's tooltip shows its address, and
 * clicking the item opens that address through FileUtility.Open. Both items share PerformClicked,
 * which tells them apart by comparing the sender with each menu item.
 */
using System;
using System.Collections.Generic;

using Teldera.DataStore;
using Teldera.Plugin.DataSource;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
	#region Class WebLinkMenuItemController
	public class WebLinkMenuItemController : BaseController
	{

        // Constructor
        public WebLinkMenuItemController()
            : base("WebLinkMenuItemController", DEPENDENCIES)
		{
		}

        // Redeclarations
		public new const string NAME = "WebLinkMenuItemController";

		// Data members
		private const string INVITE_PEOPLE_URL = "http://www.vendor.example/invite";
		private const string FORUMS_URL = "http://forums.vendor.example/";

		/// <summary>
		/// Empty, so Init needs nothing from the controllers map beyond what the base class does.
		/// </summary>
		private static readonly string[] DEPENDENCIES = new string[]
                                                        {
                                                        };
       
		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			// Try to locate the controllers
			base.Init(model, view, controllers);

			// Initialize the menu items
			View.Sidebar.MenuItems.InvitePeopleToolStripMenuItem.Click += PerformClicked;
			// Both items use one handler; the sender identifies which address to open.
			View.Sidebar.MenuItems.ForumsToolStripMenuItem.Click += PerformClicked;

			// The tooltips show the same constants that PerformClicked opens, so the shown address
			// and the opened address always match.
			View.Sidebar.MenuItems.InvitePeopleToolStripMenuItem.ToolTipText = INVITE_PEOPLE_URL;
			View.Sidebar.MenuItems.ForumsToolStripMenuItem.ToolTipText = FORUMS_URL;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		// Handlers
		private void PerformClicked(object sender, EventArgs e)
		{
			// A sender that is neither menu item does nothing.
			if (sender == View.Sidebar.MenuItems.InvitePeopleToolStripMenuItem)
			{
				// FileUtility.Open (Process.Start, or xdg-open under Mono) opens a URL in the system's
				// default handler for that scheme.
				FileUtility.Open(INVITE_PEOPLE_URL);
			}
			else if (sender == View.Sidebar.MenuItems.ForumsToolStripMenuItem)
			{
				FileUtility.Open(FORUMS_URL);
			}
		}
	}
	#endregion
}
