namespace Teldera.Plugin.DataSource.SharePoint
{
	internal static class Messages
	{
		/// <summary>
		/// Title and body of the notice shown while dropped items are read.
		/// </summary>
		internal const string TreeView_Rules_LoadingMessage = "Upload";
		internal const string TreeView_Rules_LoadingMessageBody = "Reading the dropped items...";
	}
}
