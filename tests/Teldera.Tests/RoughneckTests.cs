/*
 * Tests for the Roughneck data-source plug-in on a SQLite data store created in a temp folder for
 * each test. They cover account storage in ConfigurationController and searching stored location
 * and work-order records through RoughneckPageController. They also cover an upload that ends as a
 * recorded failure, and loading the shipped plug-in through DataSourcePluginLoader together with
 * the program's controllers. Every test works on the one store field, which Dispose closes before
 * deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Peldetix.Roughneck.Entities;
using Peldetix.Roughneck.WebServices;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Plugin.DataSource.Roughneck;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.Plugin.DataSource.Roughneck.Controllers;
using Teldera.Plugin.DataSource.Roughneck.Data;
using Teldera.Plugin.DataSource;
using Teldera.Plugin.Uploader;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Framework;
using Xunit;
using RoughneckUploader = Teldera.Plugin.DataSource.Roughneck.Uploader.Uploader;
using UploadItem = Teldera.Plugin.DataSource.Roughneck.Uploader.UploadItem;
using View = Teldera.UI.Framework.View;

namespace Teldera.Tests
{
    /// <summary>
    /// The Roughneck plug-in on a real data store. Its server's addresses are hidden strings, so the
    /// server jobs are followed to the point where they need one.
    /// </summary>
    public class RoughneckTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaRoughneckTests-" + Guid.NewGuid().ToString("N"));
        private readonly DataStoreManager store;

        public RoughneckTests()
        {
            // xUnit builds a new instance for each test, so each test gets a fresh store in its
            // own folder.
            store = SQLiteDataStoreManager.CreateDataStoreManager(folder);
        }

        public void Dispose()
        {
            // The store is disposed before its folder is deleted, so the database file is closed
            // when the deletion runs.
            store.Dispose();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AccountsAreStoredReadBackAndDeleted()
        {
            var configuration = new ConfigurationController(store);
            int changes = 0;
            // Counts AuthenticationTokenChanged events; each SetAccount call must raise it exactly
            // once.
            configuration.AuthenticationTokenChanged += delegate { changes++; };
            configuration.SetAccount("acme", "t1");
            configuration.SetAccount("beta", "t2");
            Assert.Equal(2, changes);

            // A second controller over the same store shows that accounts persist. The account set
            // last is current, and earlier accounts' tokens can still be read by name.
            var reread = new ConfigurationController(store);
            Assert.Equal("beta", reread.AccountName);
            Assert.Equal("t2", reread.AuthenticationToken);
            Assert.Equal("t1", reread.GetAuthenticationTokenByAccount("acme"));

            string deleted = null;
            reread.AccountDeleted += (sender, e) => deleted = e.AccountName;
            // Deleting the current account raises AccountDeleted with its name and clears the
            // current token. A fresh controller then lists only acme.
            reread.DeleteAccount("beta");
            Assert.Equal("beta", deleted);
            Assert.Null(reread.AuthenticationToken);
            Assert.Equal(new[] { "acme" }, new ConfigurationController(store).AccountNames);
        }

        [Fact]
        public void PageSearchesTheCurrentAccountsStoredRecords()
        {
            var configuration = new ConfigurationController(store);
            configuration.SetAccount("acme", "token");
            var crawler = new Crawler(configuration, store, new View());
            // Two acme locations and one for another account, so the search has to filter by the
            // current account as well as by text.
            store.Record.CreateRecords(new[]
            {
                new LocationLocal { Id = 1, RelatedAccount = "acme", WellId = "100/01-02", Name = "North pad" },
                new LocationLocal { Id = 2, RelatedAccount = "acme", WellId = "100/03-04", Name = "South pad" },
                new LocationLocal { Id = 3, RelatedAccount = "other", WellId = "100/05-06", Name = "North other" }
            });
            store.Record.CreateRecords(new[] { new WorkOrderLocal { Id = 7, RelatedAccount = "acme", Description = "Replace the pump" } });

            var page = new RoughneckPageController(store, configuration, crawler, null);

            // "NORTH" matches "North pad" despite the case. "North other" belongs to another
            // account and is left out, so exactly one result comes back, and its display text is
            // the well id.
            var location = Assert.Single(page.Search(AttachmentParentType.Location, "NORTH"));
            Assert.Equal(1, location.Item.Id);
            Assert.Equal("100/01-02", location.Item.DisplayText);
            // An empty query returns every location of the current account; here that is 2.
            Assert.Equal(2, page.Search(AttachmentParentType.Location, "").Count);
            // A work order is found by a word of its description, and its display text is its id,
            // 7, as a string.
            Assert.Equal("7", Assert.Single(page.Search(AttachmentParentType.WorkOrder, "pump")).Item.DisplayText);
            // No equipment records are stored, so an equipment search returns nothing.
            Assert.Empty(page.Search(AttachmentParentType.Equipment, ""));
        }

        [Fact]
        public void UploadEndsAtTheHiddenAddressAsAFailure()
        {
            var configuration = new ConfigurationController(store);
            configuration.SetAccount("acme", "token");
            var crawler = new Crawler(configuration, store, new View());
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "content");
            var item = new UploadItem { Name = "a.txt", Description = "a", Path = file, RelatedAccount = "acme", ParentType = AttachmentParentType.Location, ParentId = 1 };

            // Upload does not throw here; the failure is recorded on the item itself.
            new RoughneckUploader(crawler, configuration, item).Upload();

            Assert.Equal(UploadStatus.Failed, item.Status);
            // Exactly one error is recorded, and it is a HiddenStringException. The next line
            // checks that nothing was indexed under the crawl source.
            Assert.IsType<HiddenStringException>(Assert.Single(item.Errors).Error);
            Assert.Empty(store.Item.GetItems(Crawler.CRAWL_SOURCE, null, null));
            File.Delete(file);
        }

        [Fact]
        public void LoaderCreatesThePluginAndJoinsItsPageAndMenus()
        {
            // The plug-in folder as the build ships it, in a plug-ins folder of its own.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "Debug", "Plugins", "Roughneck");
            string plugins = Path.Combine(folder, "Plugins");
            Directory.CreateDirectory(Path.Combine(plugins, "Roughneck"));
            // Only the manifest and the plug-in assembly are copied from the shipped folder.
            foreach (string file in new[] { "Manifest.xml", "Teldera.Plugin.DataSource.Roughneck.dll" })
            {
                File.Copy(Path.Combine(shipped, file), Path.Combine(plugins, "Roughneck", file));
            }

            // The controllers the plug-in joins, created and initialized as the program does.
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            var controllersByName = new Dictionary<string, IController>();
            var loader = new DataSourcePluginLoader(model, view, controllersByName);
            // The same controllers the program uses, with the licensing controller built over this
            // loader.
            var controllers = new List<IController> { new ThreadingController(), new ClosureController(), new PageController(), new RefreshController(), new ItemsTabController(store), new SyncFileController(), new LicensingController(loader) };
            foreach (IController controller in controllers)
            {
                controller.Init(model, view, controllersByName);
                controllersByName[controller.Name] = controller;
            }
            try
            {
                // Loading happens only after every controller is registered, in the dictionary the
                // loader shares.
                loader.Init(store, plugins);

                // The plug-in is looked up under PluginInfo.PLUGIN_NAME. It uses the items tab's
                // page key rather than a page of its own.
                IDataSourcePlugin plugin = loader.LoadedPlugins[PluginInfo.PLUGIN_NAME];
                Assert.Equal(ItemsTabController.PAGE_KEY, plugin.PageKey);
                // No account is set in this test's store, and the plug-in reports itself as not
                // configured.
                Assert.False(plugin.Configured);
                var pageController = (PageController)controllers.First(c => c.Name == PageController.NAME);
                // The items tab page now holds the plug-in's RoughneckPageView, matched by type
                // name.
                Assert.Equal("RoughneckPageView", pageController.GetPage(ItemsTabController.PAGE_KEY).ContentControl.GetType().Name);
                // The account-add entry and the download-file entry both appear in the sidebar
                // context menu, matched by their resource texts.
                Assert.Contains(Resources.Menu_Home_AccountAdd, view.Sidebar.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
                Assert.Contains(Resources.Menu_FileContext_DownloadFile, view.Sidebar.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
            }
            finally
            {
                // The loader is disposed before the controllers, which go in reverse creation
                // order.
                loader.Dispose();
                for (int i = controllers.Count - 1; i >= 0; i--)
                {
                    controllers[i].Dispose();
                }
            }
        }
    }
}
