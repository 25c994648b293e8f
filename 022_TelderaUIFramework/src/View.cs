namespace Teldera.UI.Framework
{
	/// <summary>
	/// Provides a view
	/// </summary>
	public class View
	{
		/// <summary>
		/// Sliver form
		/// </summary>
		private readonly SidebarSliverForm sidebarSliver = new SidebarSliverForm();

		/// <summary>
		/// Form
		/// </summary>
		private readonly SidebarForm sidebar = new SidebarForm();

		/// <summary>
		/// System tray items
		/// </summary>
		private readonly SystemTrayItems systemTrayItems = new SystemTrayItems();

		/// <summary>
		/// Options dialog
		/// </summary>
		private readonly OptionsDialog optionsDialog = new OptionsDialog();

		/// <summary>
		/// Gets the sidebar sliver
		/// </summary>
		public SidebarSliverForm SidebarSliver
		{
			// The View creates both forms, the tray items and the options dialog as soon as it is
			// constructed, and always returns those same instances.
			get { return this.sidebarSliver; }
		}

		/// <summary>
		/// Gets the sidebar
		/// </summary>
		public SidebarForm Sidebar
		{
			get { return this.sidebar; }
		}

		/// <summary>
		/// Gets system tray items
		/// </summary>
		public SystemTrayItems SystemTrayItems
		{
			get { return this.systemTrayItems; }
		}

		/// <summary>
		/// Gets options dialog
		/// </summary>
		public OptionsDialog OptionsDialog
		{
			get { return this.optionsDialog; }
		}
	}
}
