/*
 * Init builds the controllers in dependency order: configuration first, since the crawler, upload
 * controller and folder view all take it. The upload controller is initialised before the folder
 * view that receives it. The crawler starts last, after the folder view has subscribed to its
 * events. Destroy disposes the crawler, folder view and upload controller in that order; the first
 * failure is logged and rethrown, leaving the later ones undisposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// The SharePoint data source: creates the configuration controller, the crawler, the upload
	/// controller and the folder view (which joins the menus and drag and drop), then starts the crawler.
	/// </summary>
	[Plugin(Crawler.ITEM_SOURCE, Crawler.ITEM_SOURCE, "Browse, search and share the files of your SharePoint sites")]
	public class SharePointDataSourcePlugin : BaseDataSourcePlugin
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(SharePointDataSourcePlugin));

		private ConfigurationController configurationController;
		private Crawler crawler;
		private UploadController uploadController;
		private FolderViewController folderViewController;

		public override bool Configured
		{
			// False before Init and whenever no site is configured.
			get { return configurationController != null && configurationController.SitesConfiguration.Sites.Count > 0; }
		}

		public override string PageKey
		{
			get { return FolderViewController.PAGE_KEY; }
		}

		public override void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(pluginLoader, dataStoreManager, model, view, controllers);

			configurationController = new ConfigurationController(dataStoreManager);
			crawler = new Crawler(configurationController, dataStoreManager);
			uploadController = new UploadController(dataStoreManager, configurationController, crawler);
			uploadController.Init(model, view, controllers);
			folderViewController = new FolderViewController(dataStoreManager, crawler, configurationController, uploadController);
			folderViewController.Init(model, view, controllers);

			crawler.Init();
		}

		public override void Destroy()
		{
			base.Destroy();
			try
			{
				crawler.Dispose();
				folderViewController.Dispose();
				uploadController.Dispose();
			}
			catch (Exception exception)
			{
				logger.Error("failed to destroy plugin", exception);
				// Rethrown so the caller sees the failure after it is logged.
				throw;
			}
		}

		public override void ShowConfigurationDialog(IWin32Window owner)
		{
			configurationController.ShowSitesManagementForm(owner);
		}
	}
}
