namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>Kind of a library column an upload rule set fills in.</summary>
	public enum ColumnType
	{
		Text,
		Choice,
		Number,
		DateTime
	}
}
