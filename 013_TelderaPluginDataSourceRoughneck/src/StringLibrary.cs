/*
 * Holds two groups of constants: Parameter_ entries whose values are parameter names such as
 * crawler or item, and user-interface texts for a summary panel and a loading dialog.
 */
namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Parameter names and user-interface texts of the plug-in.
	/// </summary>
	public static class StringLibrary
	{
		public const string Parameter_DataStoreManager = "dataStoreManager";
		/// <summary>
		/// The value is "configurationController", without the Admin part of the constant's name.
		/// </summary>
		public const string Parameter_AdminConfigurationController = "configurationController";
		public const string Parameter_Crawler = "crawler";
		public const string Parameter_item = "item";
		public const string Parameter_icon = "icon";
		public const string Parameter_Value = "value";
		public const string Parameter_e = "e";
		public const string Parameter_title = "title";
		public const string SummaryInfoPanel_ViewLinkFromFederatedSites = "View in Roughneck";
		public const string SummaryInfoPanel_MailLink = "Email";
		/// <summary>
		/// Holds only ":"; any spacing around it must come from the code that uses it.
		/// </summary>
		public const string SummaryInfoPanel_TitleDelimiter = ":";
		public const string LoadingDialog_Title = "Roughneck upload";
		public const string LoadingDialog_Text = "Reading the dropped items...";
	}
}
