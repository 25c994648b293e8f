using System;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Search;

namespace Teldera.Plugin.DataSource.Boxnet
{
	public class BoxnetDataSourcePluginInstaller : IPluginInstaller
	{
		public ExecutionResult Install(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

		public ExecutionResult CleanSystem(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

		/// <summary>
		/// Always removes the stored settings and synced tags; items are deleted only when
		/// removeData is true.
		/// </summary>
		public ExecutionResult CleanDatabase(bool removeData, DataStoreManager dataStoreManager)
		{
			try
			{
				dataStoreManager.UserData.DeleteUserData(BoxnetDataSourcePlugin.CONFIG_KEY);
				dataStoreManager.UserData.DeleteUserData(BoxnetDataSourcePlugin.SYNCED_TAGS_USER_DATA_KEY);

				if (removeData)
				{
					// Selects every item whose provider is the Box.net source, i.e. everything
					// this plugin created.
					var query = new SimpleSearchQuery(ItemProperty.Provider, ComparisonType.Equal, Constant.Boxnet.SOURCE);
					var items = dataStoreManager.Item.GetItems(query);
					dataStoreManager.Item.DeleteItems(items);
				}
			}
			catch (Exception ex)
			{
				// Any failure is returned as an unsuccessful result carrying the exception text
				// instead of being thrown.
				return new ExecutionResult(false, ex.ToString());
			}

			return new ExecutionResult(true);
		}
	}
}
