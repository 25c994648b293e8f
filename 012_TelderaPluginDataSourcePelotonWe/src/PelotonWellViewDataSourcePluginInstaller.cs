using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Teldera.DataStore;
using Teldera.Plugin;
using Teldera.Search;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class PelotonWellViewDataSourcePluginInstaller : IPluginInstaller
	{
		private static readonly string CertPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\TELDERA\Certificates\";
		public PelotonWellViewDataSourcePluginInstaller()
		{
		}

		public ExecutionResult Install(string pluginFolder)
		{
			try
			{
				pluginFolder = InstallerUtility.NormalizePath(pluginFolder);
				if (!Directory.Exists(CertPath))
				{
					Directory.CreateDirectory(CertPath);
				}

				if (File.Exists(pluginFolder + @"S3ASupport.dll"))
				{
					File.Copy(pluginFolder + @"S3ASupport.dll", CertPath + @"S3ASupport.dll", true);
					InstallerUtility.UnregisterDll(CertPath + @"S3ASupport.dll");
				}
				InstallerUtility.RegisterDll(CertPath + @"S3ASupport.dll");
				if (File.Exists(pluginFolder + @"S3ABrushSupport.dll"))
				{
					File.Copy(pluginFolder + @"S3ABrushSupport.dll", CertPath + @"S3ABrushSupport.dll", true);
					InstallerUtility.UnregisterDll(CertPath + @"S3ABrushSupport.dll");
				}
				InstallerUtility.RegisterDll(CertPath + @"S3ABrushSupport.dll");
			}
			catch (Exception ex)
			{
				return new ExecutionResult(false, ex.ToString());
			}

			return new ExecutionResult(true);
		}

		public ExecutionResult CleanDatabase(bool removeData, DataStoreManager dataStoreManager)
		{
			try
			{
				dataStoreManager.UserData.DeleteUserData(string.Format("Teldera.Plugin.DataSource.PelotonWellView.Crawler({0}).WellRepository", PelotonWellViewDataSourcePlugin.CRAWLER_NAME));
				dataStoreManager.UserData.DeleteUserData(string.Format("Teldera.Plugin.DataSource.PelotonWellView.Crawler({0}).AttachmentTypeRepository", PelotonWellViewDataSourcePlugin.CRAWLER_NAME));

				if (removeData == true)
				{
					ISearchQuery query = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE);
					ICollection<Entities.Item> items = dataStoreManager.Item.GetItems(query);
					dataStoreManager.Item.DeleteItems(items);
				}
			}
			catch (Exception ex)
			{
				return new ExecutionResult(false, ex.ToString());
			}

			return new ExecutionResult(true);
		}

		public ExecutionResult CleanSystem(string pluginFolder)
		{
			return new ExecutionResult(true);
		}

	}
}
