/*
 * Tests for the PelotonWellView data-source plug-in on a SQLite data store created in a temp
 * folder for each test. The plug-in is initialized and destroyed against the program's page,
 * items-tab, refresh and licensing controllers. Other tests compare connection configurations,
 * check signature verification and drive an upload through private UploadController and Crawler
 * methods by reflection. The rest clean the plug-in's stored data through its installer, and raise
 * the sidebar context menu over a shown form to see when Open Attachment is offered. Several tests
 * store a configuration under ConfigurationController.CONFIG_KEY before building the controllers
 * that read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Entities;
using Teldera.Plugin.DataSource;
using Teldera.Plugin.DataSource.PelotonWellView;
using Teldera.Plugin.Uploader;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.Utility;
using Xunit;
using View = Teldera.UI.Framework.View;

namespace Teldera.Tests
{
    /// <summary>
    /// The WellView plug-in (012): joined as the plug-in loader joins it, its configuration,
    /// registration, upload and context menu jobs. The WellView database (OleDb) is out of reach
    /// under Mono; the WellView I/O objects are the stand-ins in stubs/WellViewIO.
    /// </summary>
    [Collection("WinForms")]
    public class WellViewTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaWellViewTests_" + Guid.NewGuid().ToString("N"));
        private readonly DataStoreManager dataStoreManager;

        public WellViewTests()
        {
            Directory.CreateDirectory(folder);
            dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(folder);
        }

        public void Dispose()
        {
            dataStoreManager.Dispose();
            // IOException on deletion is swallowed, so a file still held open does not fail a test
            // that otherwise passed.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>The controllers the plug-in takes from the program, joined as it joins them.</summary>
        private IDictionary<string, IController> CreateProgramControllers(Model model, View view)
        {
            // The dictionary exists before the controllers, so the loader handed to
            // LicensingController holds the same instance and sees every controller registered
            // into it below.
            var controllers = new Dictionary<string, IController>();
            foreach (IController controller in new IController[]
            {
                new PageController(), new ItemsTabController(dataStoreManager), new RefreshController(),
                new LicensingController(new DataSourcePluginLoader(model, view, controllers))
            })
            {
                // Each Init runs before that controller is registered, so during Init it finds
                // only the controllers listed before it.
                controller.Init(model, view, controllers);
                controllers[controller.Name] = controller;
            }
            return controllers;
        }

        private static ConfigurationProperties AccessConfiguration(string filename)
        {
            // An Access connection pointing at the given file name; no database file is created at
            // that path.
            return new ConfigurationProperties
            {
                ConnectionParameters = new ConnectionParameters { ConnectionType = ConnectionType.Access, Filename = filename }
            };
        }

        [Fact]
        public void PluginLoadsAndJoinsItsPageAndMenus()
        {
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            IDictionary<string, IController> controllers = CreateProgramControllers(model, view);
            var pageController = (PageController)controllers[PageController.NAME];
            var plugin = new PelotonWellViewDataSourcePlugin();

            // The plug-in must report itself loadable before Init is called.
            Assert.True(plugin.PluginLoadable.Succeeded);
            // The first Init argument is null; the store, model, view and controllers follow.
            plugin.Init(null, dataStoreManager, model, view, controllers);
            try
            {
                // No configuration is stored in this test's data store, and the plug-in reports
                // itself as not configured.
                Assert.False(plugin.Configured);
                Assert.True(pageController.ContainsPage(plugin.PageKey));
                Assert.IsType<WellViewPageView>(pageController.GetPage(plugin.PageKey).ContentControl);
                string[] menu = view.Sidebar.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray();
                Assert.Contains("Open Attachment", menu);
                Assert.Contains("Process Attachments", menu);
                Assert.Contains("Forget Configuration", menu);
            }
            finally
            {
                // Destroy runs even if an assert fails, so the page and menu entries are taken
                // back out of the program's controllers.
                plugin.Destroy();
            }
            // After Destroy the plug-in's page and its Open Attachment entry are gone.
            Assert.False(pageController.ContainsPage(plugin.PageKey));
            Assert.DoesNotContain("Open Attachment", view.Sidebar.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
        }

        [Fact]
        public void ConfigurationEqualityComparesEveryConnectionField()
        {
            // A factory, so each call returns a new but equal configuration; every case below
            // changes a single field of a fresh copy.
            Func<ConfigurationProperties> sqlServer = () => new ConfigurationProperties
            {
                ConnectionParameters = new ConnectionParameters { ConnectionType = ConnectionType.SqlServer, SqlServer = "db1", SqlServerDatabase = "wv", TrustedConnection = true }
            };
            Assert.True(sqlServer().Equals(sqlServer()));

            var other = sqlServer();
            other.ConnectionParameters.SqlServer = "db2";
            Assert.False(sqlServer().Equals(other));
            other = sqlServer();
            other.ConnectionParameters.SqlServerDatabase = "wv2";
            Assert.False(sqlServer().Equals(other));
            other = sqlServer();
            other.ConnectionParameters.TrustedConnection = false;
            Assert.False(sqlServer().Equals(other));

            // Trusted Connection belongs to SQL Server: an Oracle login keeps its user and password.
            using (var dialog = new ConfigurationDialog())
            {
                // Setting the properties and reading them back goes through the dialog. An Oracle
                // connection with TrustedConnection set must still keep its username and password.
                dialog.ConfigurationProperties = new ConfigurationProperties
                {
                    ConnectionParameters = new ConnectionParameters { ConnectionType = ConnectionType.Oracle, ConnectionString = "wv", TrustedConnection = true, Username = "ann", Password = "pw" }
                };
                Assert.Equal("ann", dialog.ConfigurationProperties.ConnectionParameters.Username);
                Assert.Equal("pw", dialog.ConfigurationProperties.ConnectionParameters.Password);
            }
        }

        [Fact]
        public void RegistrationRefusesAWrongCode()
        {
            byte[] machineCode = System.Text.Encoding.ASCII.GetBytes("machine code");
            // Neither a 40-byte array nor a short hex-parsed value passes verification against
            // this machine code.
            Assert.False(RegistrationManager.VerifySignature(machineCode, new byte[40]));
            Assert.False(RegistrationManager.VerifySignature(machineCode, StringUtility.ParseHexString("0123456789ABCDEF")));
        }

        [Fact]
        public void UploadTaskWritesTheFileThroughTheIOObjectAndIndexesIt()
        {
            string file = Path.Combine(folder, "report.txt");
            File.WriteAllText(file, "well report");
            // The configuration is stored first, so the ConfigurationController built next reads
            // it.
            dataStoreManager.UserData.SetUserData(ConfigurationController.CONFIG_KEY, AccessConfiguration(Path.Combine(folder, "wv.mdb")));
            var configurationController = new ConfigurationController(dataStoreManager);
            var crawler = new Crawler("test", dataStoreManager, configurationController);
            var uploadController = new UploadController(dataStoreManager, configurationController, crawler);
            // Two well ids, so the upload must produce one indexed item per well.
            var item = new UploadItem { Name = "report", Path = file, Extension = ".txt", Date = new DateTime(2020, 5, 6), WellIds = new[] { "W1", "W2" } };
            try
            {
                // The database tells the WellView version; it is out of reach here, so the IO
                // object is made for a known version first, as the first upload would.
                typeof(UploadController).GetMethod("CreateWellViewIOObject", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(uploadController, new object[] { WellViewVersion.WellView310 });
                // The task-start handler is invoked directly with a null sender, and the item's
                // status is checked right after it returns.
                typeof(UploadController).GetMethod("OnUploadTaskStart", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(uploadController, new object[] { null, new TaskStartEventArgs<UploadItem>(item) });

                Assert.Equal(UploadStatus.Completed, item.Status);
                IList<Item> indexed = dataStoreManager.Item.GetItems(Crawler.ITEM_SOURCE, null, null);
                // One item for each well id, with the well id as its path, the file name with
                // extension as its description, and distinct ids.
                Assert.Equal(new[] { "W1", "W2" }, indexed.Select(i => i.Path).OrderBy(p => p));
                Assert.All(indexed, i => Assert.Equal("report.txt", i.Description));
                Assert.NotEqual(indexed[0].Id, indexed[1].Id);
                // The uploaded source file stays in place.
                Assert.True(File.Exists(file));

                // The upload dialog takes a file without an extension, and a well without an IDA.
                var wells = new WellRepository();
                // AddWell builds the display name from the second argument: "7" gives "Well 7",
                // and a null second argument gives an empty string.
                Assert.Equal("Well 7", wells.AddWell(new Well("W1", "7", "Seven")));
                Assert.Equal(string.Empty, wells.AddWell(new Well("W3", null, "Unnamed")));
                // The crawler's well and attachment-type repositories are set through its private
                // setter methods before the dialog is created over that crawler.
                typeof(Crawler).GetMethod("SetWellRepository", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(crawler, new object[] { wells });
                typeof(Crawler).GetMethod("SetAttachmentTypeRepository", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(crawler, new object[] { new AttachmentTypeRepository() });
                string bare = Path.Combine(folder, "README");
                File.WriteAllText(bare, "notes");
                using (var dialog = new WorkFlowDialogController(dataStoreManager, crawler, "W1"))
                {
                    dialog.SetItems(new List<string> { bare });
                    // A file with no extension keeps its whole name, README, as the row name, and
                    // is the only row.
                    Assert.Equal("README", Assert.Single(dialog.Dialog[UploadItemType.File].ItemRows).Name.Text);
                }
            }
            finally
            {
                // Disposed in finally, so the controller is released even when an assert fails.
                uploadController.Dispose();
            }
        }

        [Fact]
        public void CleanDatabaseDeletesTheConfigurationTheCrawlStateAndTheAttachments()
        {
            dataStoreManager.UserData.SetUserData(ConfigurationController.CONFIG_KEY, AccessConfiguration(Path.Combine(folder, "wv.mdb")));
            // The key under which the crawler keeps its state is built from CRAWLER_NAME; a name X
            // gives Teldera.Plugin.DataSource.PelotonWellView.Crawler(X).CrawlerData.
            string crawlerDataKey = string.Format("Teldera.Plugin.DataSource.PelotonWellView.Crawler({0}).CrawlerData", PelotonWellViewDataSourcePlugin.CRAWLER_NAME);
            dataStoreManager.UserData.SetUserData(crawlerDataKey, "state");
            // One indexed item under the plug-in's ITEM_SOURCE, so the clean-up has items to
            // remove.
            dataStoreManager.Item.CreateItem(Item.CreateItem("a", Crawler.ITEM_SOURCE, ItemType.File, "W1", "report.txt", "me", DateTime.Now, "txt"));

            // CleanDatabase(true) must succeed and remove all three kinds of data: configuration,
            // crawler state and indexed items.
            Assert.True(new PelotonWellViewDataSourcePluginInstaller().CleanDatabase(true, dataStoreManager).Succeeded);
            Assert.False(dataStoreManager.UserData.IsUserDataStored(ConfigurationController.CONFIG_KEY));
            Assert.False(dataStoreManager.UserData.IsUserDataStored(crawlerDataKey));
            Assert.Empty(dataStoreManager.Item.GetItems(Crawler.ITEM_SOURCE, null, null));
        }

        [Fact]
        public void OpenAttachmentIsOfferedForSelectedWellViewItems()
        {
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            IDictionary<string, IController> controllers = CreateProgramControllers(model, view);
            var itemsTabController = (ItemsTabController)controllers[ItemsTabController.NAME];
            var contextMenuController = new ContextMenuController(dataStoreManager, new ConfigurationController(dataStoreManager));
            contextMenuController.Init(model, view, controllers);
            // Single also asserts that the sidebar menu holds exactly one Open Attachment entry.
            MenuItem openAttachment = view.Sidebar.ContextMenu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Open Attachment");

            // Walks up to the top control. If that is not a form it is put in a new one, so the
            // file list is shown on screen and has a screen position.
            Control top = itemsTabController.FileItemsView;
            while (top.Parent != null)
            {
                top = top.Parent;
            }
            Form form = top as Form ?? new Form { Controls = { top } };
            form.Size = new System.Drawing.Size(400, 600);
            form.Show();
            try
            {
                Application.DoEvents();
                FileListView files = itemsTabController.FileItemsView;
                // The cursor moves to the centre of the file list before the popup is raised; a
                // 300×500 list gives (150, 250) in list coordinates, turned into screen
                // coordinates.
                Cursor.Position = files.PointToScreen(new System.Drawing.Point(files.Width / 2, files.Height / 2));
                Application.DoEvents();
                // OnPopup is not public, so it is found by reflection on the ContextMenu type to
                // raise the popup as a right-click would.
                MethodInfo onPopup = typeof(Menu).Assembly.GetType("System.Windows.Forms.ContextMenu").GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance);

                // With only an item from another source selected, Open Attachment stays hidden.
                files.SelectedItems.Add(new FileViewItem(Item.CreateItem("1", "Files", ItemType.File, "/x", "notes.txt", "me", DateTime.Now, "txt")));
                onPopup.Invoke(view.Sidebar.ContextMenu, new object[] { EventArgs.Empty });
                Assert.False(openAttachment.Visible);

                // Once an item from Crawler.ITEM_SOURCE is also selected, the entry becomes
                // visible, even with the other item still in the selection.
                files.SelectedItems.Add(new FileViewItem(Item.CreateItem("2", Crawler.ITEM_SOURCE, ItemType.File, "W1", "report.txt", "me", DateTime.Now, "txt")));
                onPopup.Invoke(view.Sidebar.ContextMenu, new object[] { EventArgs.Empty });
                Assert.True(openAttachment.Visible);
            }
            finally
            {
                // The form is closed and the context menu controller disposed even when an assert
                // fails.
                form.Close();
                contextMenuController.Dispose();
            }
        }
    }
}
