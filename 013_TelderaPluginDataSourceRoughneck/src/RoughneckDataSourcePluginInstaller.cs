/*
 * Install and CleanSystem have no work and report success. CleanDatabase removes the plug-in's
 * user data and, when removeData is set, its items and record tables. Any exception in
 * CleanDatabase is returned as a failed result carrying its text, instead of being thrown.
 */
using System;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.Roughneck.Data;

namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Nothing to install; on removal drops the accounts and settings, and with removeData the
	/// plug-in's records and items.
	/// </summary>
	public class RoughneckDataSourcePluginInstaller : IPluginInstaller
	{
		public ExecutionResult Install(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

		public ExecutionResult CleanSystem(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

		public ExecutionResult CleanDatabase(bool removeData, DataStoreManager dataStoreManager)
		{
			try
			{
				// Each key is deleted only if it is stored, so a second run finds nothing and
				// still succeeds.
				foreach (string key in new[] { PluginInfo.CONFIG_KEY, Crawler.DATA_VERSION_KEY, UserDataKeys.UploadFormBounds })
				{
					if (dataStoreManager.UserData.IsUserDataStored(key))
					{
						dataStoreManager.UserData.DeleteUserData(key);
					}
				}

				if (removeData)
				{
					// Items go before the tables are dropped. An exception midway leaves the later
					// steps undone.
					dataStoreManager.Item.DeleteItems(dataStoreManager.Item.GetItems(Crawler.CRAWL_SOURCE, null, null));
					dataStoreManager.Record.DropTable<CrawlerData>();
					dataStoreManager.Record.DropTable<LocationLocal>();
					dataStoreManager.Record.DropTable<EquipmentLocal>();
					dataStoreManager.Record.DropTable<WorkOrderLocal>();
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
