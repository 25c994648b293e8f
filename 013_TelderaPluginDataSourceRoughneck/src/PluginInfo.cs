namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Names of the plug-in. PLUGIN_NAME is also the Source of its items (Crawler.CRAWL_SOURCE) and
	/// the module name the licence check looks up.
	/// </summary>
	public static class PluginInfo
	{
		public const string PLUGIN_NAME = Crawler.CRAWL_SOURCE;
		public const string PLUGIN_DESCRIPTION = "Find and share the attachments of your Roughneck locations, equipment and work orders";
		public const string CONFIG_KEY = "Teldera.Plugin.DataSource.Roughneck.Configuration";
	}
}
