namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>Item sources the uploader looks up.</summary>
	internal static class ItemInfos
	{
		public const string EMAIL = "Email";
	}
}
