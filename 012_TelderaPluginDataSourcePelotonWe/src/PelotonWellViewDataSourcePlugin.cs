using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	/// <summary>
	/// The WellView data source: creates and joins the configuration, crawler, upload, context
	/// menu and page controllers. A locked plug-in loads only once it is registered.
	/// </summary>
	[Plugin(GUID, NAME, "Index WellView well attachments and file documents into wells")]
	public class PelotonWellViewDataSourcePlugin : BaseDataSourcePlugin
	{
		public const string GUID = "{6C3F0E52-8D1B-4B7A-9A0E-3F5B2C7D9E14}";
		public const string NAME = "WellView";
		/// <summary>The crawler's name, part of the user-data keys it stores its repositories under.</summary>
		public const string CRAWLER_NAME = "PelotonWellView";

		private static readonly ILog log = LogManager.GetLogger(typeof(PelotonWellViewDataSourcePlugin));

		private ConfigurationController configurationController;
		private Crawler crawler;
		private UploadController uploadController;
		private ContextMenuController contextMenuController;
		private DataSourceController dataSourceController;

		public override string Name
		{
			get { return NAME; }
		}

		public override bool Configured
		{
			get { return configurationController != null && configurationController.ConfigurationProperties != null && configurationController.ConfigurationProperties.IsValid(); }
		}

		public override string PageKey
		{
			get { return DataSourceController.PageKey; }
		}

		/// <summary>
		/// A locked plug-in shows the locked dialog; its Register button runs the registration,
		/// and the plug-in loads only if that succeeds.
		/// </summary>
		public override ExecutionResult PluginLoadable
		{
			get
			{
				RegistrationManager registrationManager = new RegistrationManager(DataStoreManager);
				if (registrationManager.IsLocked())
				{
					using (PluginLockedDialog lockedDialog = new PluginLockedDialog())
					{
						if (lockedDialog.ShowDialog() != DialogResult.OK || !registrationManager.RegisterPlugin(null))
						{
							return new ExecutionResult(false, "The WellView plug-in is not registered.");
						}
					}
				}
				return base.PluginLoadable;
			}
		}

		/// <summary>The crawler starts last, once every controller listening to it is joined.</summary>
		public override void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(pluginLoader, dataStoreManager, model, view, controllers);

			configurationController = new ConfigurationController(dataStoreManager);
			crawler = new Crawler(CRAWLER_NAME, dataStoreManager, configurationController);

			uploadController = new UploadController(dataStoreManager, configurationController, crawler);
			uploadController.Init(model, view, controllers);

			contextMenuController = new ContextMenuController(dataStoreManager, configurationController);
			contextMenuController.Init(model, view, controllers);

			dataSourceController = new DataSourceController(configurationController, crawler, uploadController);
			dataSourceController.Init(model, view, controllers);

			crawler.Init();
		}

		public override void Destroy()
		{
			base.Destroy();
			try
			{
				crawler.Dispose();
				dataSourceController.Dispose();
				contextMenuController.Dispose();
				uploadController.Dispose();
			}
			catch (Exception exception)
			{
				log.Error("failed to destroy plugin", exception);
				throw;
			}
		}

		public override void ShowConfigurationDialog(IWin32Window owner)
		{
			configurationController.Show(owner);
		}
	}
}
