/*
 * Event data ConfigurationController raises after saving a change: the kind of change and the site
 * configuration it concerns.
 */
using System;

namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	public class ConfigurationChangedEventArgs : EventArgs
	{
		public ConfigurationChangedEventArgs(ConfigurationChangeType changeType, SiteConfiguration siteConfiguration)
		{
			ChangeType = changeType;
			SiteConfiguration = siteConfiguration;
		}

		public ConfigurationChangeType ChangeType { get; private set; }

		public SiteConfiguration SiteConfiguration { get; private set; }
	}
}
