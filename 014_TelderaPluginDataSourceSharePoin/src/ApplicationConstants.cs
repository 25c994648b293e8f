namespace Teldera.Plugin.DataSource.SharePoint
{
	internal static class ApplicationConstants
	{
		/// <summary>Characters a SharePoint file or folder name cannot hold.</summary>
		public const string INVALID_FILENAME_CHARS = "\\/:*?\"<>|#%&{}~";
	}
}
