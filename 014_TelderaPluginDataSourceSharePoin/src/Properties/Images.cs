using System.Drawing;

namespace Teldera.Plugin.DataSource.SharePoint.Properties
{
	/// <summary>Icons of the SharePoint page (blank placeholders).</summary>
	internal static class Images
	{
		private static readonly Icon folderOpen16 = Icon.FromHandle(new Bitmap(16, 16).GetHicon());

		internal static Icon FolderOpen16 { get { return folderOpen16; } }
	}
}
