/*
 * Holds the plug-in's menu captions as string constants, grouped by name prefix into Home and
 * FileContext entries; being const, their values are compiled into each calling assembly, so
 * changing one means rebuilding those callers.
 */
namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Menu texts of the plug-in.
	/// </summary>
	public static class Resources
	{
		public const string Menu_Home_AccountAdd = "Sign in to Roughneck...";
		public const string Menu_Home_AccountOpen = "Open";
		public const string Menu_Home_AccountManage = "Manage accounts...";
		public const string Menu_Home_AccountServiceAddress = "Service address...";
		public const string Menu_FileContext_DownloadFile = "Download...";
		public const string Menu_FileContext_RenameFile = "Rename...";
		public const string Menu_FileContext_UploadFile = "Delete from Roughneck";
	}
}
