/*
 * Registers the Box.net data source. Init loads or creates the stored configuration, builds an
 * authentication controller from the saved token and makes sure the comments and folder tables
 * exist. It then builds the crawler, upload and folder controllers, which share the data store and
 * that authentication controller. Token changes raised by the authentication controller are
 * written back to user data under CONFIG_KEY. Destroy unhooks that handler and disposes the
 * crawler and controllers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Boxnet
{
	[Plugin(NAME, NAME, "Manage and share your Box.net files")]
	public class BoxnetDataSourcePlugin : BaseDataSourcePlugin
	{
		public const string NAME = "Box.net";
		public const string CONFIG_KEY = "Teldera.Plugin.DataSource.Boxnet.BoxnetDataSourcePlugin";
		public const string SYNCED_TAGS_USER_DATA_KEY = "Teldera.Plugin.DataSource.Boxnet.SyncedTags";
		private static readonly ILog logger = LogManager.GetLogger(typeof (BoxnetDataSourcePlugin));

		private CutCopyPasteController cutCopyPasteController;
		private BoxnetFolderViewController folderController;

		public Crawler Crawler
		{
			get { return crawler; }
		}

		private Crawler crawler;
		private BoxnetConfigurationProperties configProperties;
		private AuthenticationController authenticationController;
		private UploadController uploadController;

		/// <summary>
		/// Gets the Box.net authentication controller
		/// </summary>
		public AuthenticationController AuthenticationController
		{
			get { return authenticationController; }
		}

		public override string Name
		{
			get { return NAME; }
		}

		public override bool Configured
		{
			// True only when the properties exist and their token getter returns non-null, so a
			// newly created default configuration counts as unconfigured.
			get { return configProperties != null && configProperties.AuthToken != null; }
		}

		public override string PageKey
		{
			get { return "Box.net"; }
		}

		public override void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(pluginLoader,dataStoreManager, model, view, controllers);

			// Must run before the controllers below are built, because it creates the
			// authenticationController they all receive.
			this.LoadConfiguration();

			// create the tables
			try
			{
				// A failure here is only logged, so Init still goes on to build the controllers.
				dataStoreManager.Record.CreateTable<CommentsRecord>(false);
			}
			catch (Exception exception)
			{
				BoxnetDataSourcePlugin.logger.ErrorFormat("Failed to create comments table", new object[0]);
				BoxnetDataSourcePlugin.logger.ErrorFormat(exception.Message, new object[0]);
			}

			try
			{
				dataStoreManager.Record.CreateTable<BoxnetFolderRecord>(false);
			}
			catch (Exception exception)
			{
				BoxnetDataSourcePlugin.logger.ErrorFormat("Failed to create s3object table", new object[0]);
				BoxnetDataSourcePlugin.logger.ErrorFormat(exception.Message, new object[0]);
			}

			// initialize plugin
			this.crawler = new Crawler(this.authenticationController, dataStoreManager);
			this.cutCopyPasteController = new CutCopyPasteController();
			this.uploadController = new UploadController(dataStoreManager, this.authenticationController ,this.crawler);
			this.uploadController.Init(model, view, controllers);

			this.folderController = new BoxnetFolderViewController(dataStoreManager, this.crawler, this.authenticationController, this.uploadController, this.cutCopyPasteController);
			this.folderController.Init(model, view, controllers);

			// Runs last, after every controller holding the crawler has been built and
			// initialised.
			this.crawler.Init();
		}

		public override void Destroy()
		{
			base.Destroy();

			try
			{
				// Unhooked first so that a token change during teardown does not save the
				// configuration. Any failure in this block is logged and rethrown.
				this.authenticationController.AuthTokenChanged -= new EventHandler<AuthTokenChangedEventArgs>(this.OnAuthTokenChanged);

				this.crawler.Dispose();
				this.folderController.Dispose();
				this.uploadController.Dispose();
			}
			catch (Exception exception)
			{
				BoxnetDataSourcePlugin.logger.Error("failed to destroy plugin", exception);
				throw;
			}
		}

		public override void ShowConfigurationDialog(IWin32Window owner)
		{
			new BoxnetConfigurationController(this.authenticationController).Configure(owner);
		}

		private void SaveConfiguration()
		{
			this.DataStoreManager.UserData.SetUserData(CONFIG_KEY, this.configProperties);
		}

		public BoxnetConfigurationProperties GetConfiguration()
		{
			// Uses GetUserData and a direct cast instead of TryGetUserData, so it relies on the
			// entry existing; LoadConfiguration saves a default during Init.
			return (BoxnetConfigurationProperties) this.DataStoreManager.UserData.GetUserData(CONFIG_KEY);
		}

		private void LoadConfiguration()
		{
			// The as-cast gives null both when nothing is stored and when the stored object is
			// another type; in either case a default is created and saved at once.
			this.configProperties = this.DataStoreManager.UserData.TryGetUserData(CONFIG_KEY) as BoxnetConfigurationProperties;
			if (this.configProperties == null)
			{
				configProperties = new BoxnetConfigurationProperties();
				this.SaveConfiguration();
			}

			// On first run the saved token is null, so the controller starts without one.
			this.authenticationController = new AuthenticationController(configProperties.AuthToken);
			this.authenticationController.AuthTokenChanged += new EventHandler<AuthTokenChangedEventArgs>(this.OnAuthTokenChanged);
		}

		private void OnAuthTokenChanged(object sender, AuthTokenChangedEventArgs e)
		{
			// Each change overwrites the stored configuration, so the next LoadConfiguration reads
			// the latest token.
			this.configProperties.AuthToken = e.AuthToken;
			this.SaveConfiguration();
		}
	}
}
