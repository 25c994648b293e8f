/*
 * Install and CleanSystem do nothing and report success. CleanDatabase deletes the stored site
 * configuration and crawled tree, and when removeData is set, every item whose source is this
 * plug-in's. Any exception comes back as a failed result holding its text instead of being thrown,
 * and steps already done are not undone.
 */
using System;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Search;

namespace Teldera.Plugin.DataSource.SharePoint
{
	public class SharePointDataSourcePluginInstaller : IPluginInstaller
	{
		public ExecutionResult Install(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

		public ExecutionResult CleanSystem(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

		/// <summary>Removes the site configuration and crawled tree; the crawled items too when removeData is set.</summary>
		public ExecutionResult CleanDatabase(bool removeData, DataStoreManager dataStoreManager)
		{
			try
			{
				dataStoreManager.UserData.DeleteUserData(ConfigurationController.CONFIG_KEY);
				dataStoreManager.UserData.DeleteUserData(Crawler.CRAWLED_SITES_KEY);
				if (removeData)
				{
					// Loads every item from this source and deletes them in one call.
					dataStoreManager.Item.DeleteItems(dataStoreManager.Item.GetItems(new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE)));
				}
			}
			catch (Exception ex)
			{
				return new ExecutionResult(false, ex.ToString());
			}
			return new ExecutionResult(true);
		}
	}
}
