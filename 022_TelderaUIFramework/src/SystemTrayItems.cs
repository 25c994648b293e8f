using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Provides system tray items
	/// </summary>
	public class SystemTrayItems
	{
		/// <summary>
		/// Notify icon
		/// </summary>
		private readonly NotifyIcon notifyIcon = new NotifyIcon
		{
			Icon = normalIcon,
			ContextMenu = new ContextMenu(),
			Text = ICON_TEXT,
			Visible = false
		};

		/// <summary>
		/// Show menu item
		/// </summary>
		private readonly MenuItem showMenuItem = new MenuItem("Show Sidebar")
		{
			DefaultItem = true
		};

		/// <summary>
		/// Quit menu item
		/// </summary>
		private readonly MenuItem quitMenuItem = new MenuItem("Quit");

		/// <summary>
		/// Icon
		/// </summary>
		public const string ICON_TEXT = "Teldera";

		/// <summary>
		/// Icon size
		/// </summary>
		private static readonly Size iconSize = new Size(16, 16);

		/// <summary>
		/// Normal icon
		/// </summary>
		private static readonly Icon normalIcon = new Icon(GeneralResources.Teldera, iconSize);

		/// <summary>
		/// Uploading icon
		/// </summary>
		private static readonly Icon uploadingIcon = new Icon(GeneralResources.TelderaUploading, iconSize);

		/// <summary>
		/// Uploading icon shrinked
		/// </summary>
		private static readonly Icon uploadingIconShrinked = new Icon(GeneralResources.TelderaUploadingShrinked, iconSize);

		/// <summary>
		/// Instantiates a new sidebar notify icon
		/// </summary>
		public SystemTrayItems()
		{
			// Show is added first, and as DefaultItem it is drawn in bold.
			this.notifyIcon.ContextMenu.MenuItems.Add(this.showMenuItem);
			this.notifyIcon.ContextMenu.MenuItems.Add(this.quitMenuItem);
		}

		/// <summary>
		/// Normal icon
		/// </summary>
		public Icon NormalIcon
		{
			// The icons are static, so every instance shares the same Icon objects, built once at
			// 16x16.
			get { return normalIcon; }
		}

		/// <summary>
		/// Uploading icon
		/// </summary>
		public Icon UploadingIcon
		{
			get { return uploadingIcon; }
		}

		/// <summary>
		/// Uploading icon shrinked
		/// </summary>
		public Icon UploadingIconShrinked
		{
			get { return uploadingIconShrinked; }
		}

		/// <summary>
		/// Gets the notify icon
		/// </summary>
		public NotifyIcon Icon
		{
			get { return this.notifyIcon; }
		}

		/// <summary>
		/// Gets the show menu item
		/// </summary>
		public MenuItem ShowMenuItem
		{
			get { return this.showMenuItem; }
		}

		/// <summary>
		/// Gets the quit menu item
		/// </summary>
		public MenuItem QuitMenuItem
		{
			get { return this.quitMenuItem; }
		}
	}
}
