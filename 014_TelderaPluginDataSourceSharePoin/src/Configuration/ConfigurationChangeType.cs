/*
 * Kind of change ConfigurationController reports for one site configuration.
 */
namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	public enum ConfigurationChangeType
	{
		SiteAdded,
		SiteUpdated,
		SiteRemoved
	}
}
