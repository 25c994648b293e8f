/*
 * On Init, one ConfigurationController is built and shared by every other part, and the Crawler is
 * passed to the upload, file-menu and page controllers. The host's page and licensing controllers
 * are looked up by name in the controllers dictionary for the home-page menu. Destroy disposes the
 * parts in a fixed order and rethrows the first failure after logging it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.Plugin.DataSource.Roughneck.Controllers;
using Teldera.Plugin.DataSource.Roughneck.Uploader;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// The Roughneck data source: creates the configuration controller, the crawler, the upload
	/// controller, the page and the two context-menu controllers, joins them to the program's
	/// controllers and starts the crawler last.
	/// </summary>
	[Plugin(PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_DESCRIPTION)]
	public class RoughneckDataSourcePlugin : BaseDataSourcePlugin
	{
		/// <summary>
		/// Used only by Destroy, to log a failed teardown.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(typeof(RoughneckDataSourcePlugin));

		/// <summary>
		/// These fields stay null until Init runs; only Configured checks for that.
		/// </summary>
		private ConfigurationController configurationController;
		private Crawler crawler;
		private UploadController uploadController;
		private FileContextMenuController fileContextMenuController;
		private HomePageContextMenuController homePageContextMenuController;
		private RoughneckPageController pageController;

		public ConfigurationController ConfigurationController
		{
			get { return configurationController; }
		}

		public Crawler Crawler
		{
			get { return crawler; }
		}

		public RoughneckPageController PageController
		{
			get { return pageController; }
		}

		public override bool Configured
		{
			// Can be read before Init: it reports false until the configuration controller exists
			// and holds an authentication token.
			get { return configurationController != null && configurationController.AuthenticationToken != null; }
		}

		public override string PageKey
		{
			get { return RoughneckPageController.PAGE_KEY; }
		}

		public override void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(pluginLoader, dataStoreManager, model, view, controllers);

			// Built first because the crawler and every controller below take it as an argument.
			configurationController = new ConfigurationController(dataStoreManager);
			crawler = new Crawler(configurationController, dataStoreManager, view);

			// Each controller is constructed and then given the model, view and shared controller
			// dictionary through Init. The upload controller must exist before the page
			// controller, which takes it as an argument.
			uploadController = new UploadController(dataStoreManager, configurationController, crawler);
			uploadController.Init(model, view, controllers);

			fileContextMenuController = new FileContextMenuController(crawler, configurationController, dataStoreManager);
			fileContextMenuController.Init(model, view, controllers);

			pageController = new RoughneckPageController(dataStoreManager, configurationController, crawler, uploadController);
			pageController.Init(model, view, controllers);

			// This controller gets no Init call and takes its dependencies directly. A missing
			// name throws KeyNotFoundException, and a wrong type throws InvalidCastException.
			homePageContextMenuController = new HomePageContextMenuController(view, model, configurationController,
				(PageController)controllers[Teldera.UI.Controllers.PageModule.PageController.NAME],
				(LicensingController)controllers[LicensingController.NAME]);

			// The crawler starts only after every part that consumes it has been built.
			crawler.Init();
		}

		public override void Destroy()
		{
			base.Destroy();

			// A throwing Dispose skips the parts after it. Destroy before Init also fails here,
			// because crawler is still null.
			try
			{
				crawler.Dispose();
				homePageContextMenuController.Dispose();
				pageController.Dispose();
				fileContextMenuController.Dispose();
				uploadController.Dispose();
			}
			catch (Exception exception)
			{
				logger.Error("failed to destroy plugin", exception);
				throw;
			}
		}

		/// <summary>
		/// Signs in a first account, or manages the accounts once there are some.
		/// </summary>
		public override void ShowConfigurationDialog(IWin32Window owner)
		{
			// With no stored account, the sign-in form opens with a null second argument; with one
			// or more accounts, the management form opens instead.
			if (configurationController.AccountNames.Count == 0)
			{
				configurationController.ShowConfigurationForm(owner, null);
			}
			else
			{
				configurationController.ShowAccountManagementForm(owner);
			}
		}
	}
}
