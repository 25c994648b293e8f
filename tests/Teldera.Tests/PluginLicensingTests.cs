/*
 * Integration test for the plug-in licence gate. It copies the plug-in folders from the build
 * output into a temporary Plugins folder and wires the program's controllers to a
 * DataSourcePluginLoader over a SQLite data store, then loads the plug-ins. It checks that no
 * loaded plug-in has a valid module licence and that activating any plug-in's page leaves the home
 * page active. A page owned by no plug-in can still be activated. Dispose deletes the temporary
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Plugin.DataSource;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Framework;
using Xunit;
using View = Teldera.UI.Framework.View;

namespace Teldera.Tests
{
    /// <summary>
    /// The three plug-ins as the build ships them, loaded by the loader beside the licensing controller
    /// of the program: each is licensed under the name it is loaded under, so its page is refused.
    /// </summary>
    [Collection("WinForms")]
    public class PluginLicensingTests : IDisposable
    {
        /// <summary>
        /// The folder is unique to each test instance and holds both the plug-in copies and the
        /// data store, so separate runs share no files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaPluginLicensingTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ShippedPluginsLoadFromTheirFoldersAndTheirPagesStayBehindTheLicence()
        {
            // The path goes four levels up from the test binary folder, then into
            // bin/Debug/Plugins. Directory.GetFiles throws if that build layout is not there.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin", "Debug", "Plugins");
            string plugins = Path.Combine(folder, "Plugins");
            // Each name gets its own subfolder under Plugins; copying four folders is why exactly
            // four loaded plug-ins are expected.
            foreach (string name in new[] { "Boxnet", "PelotonWellView", "Roughneck", "SharePoint" })
            {
                Directory.CreateDirectory(Path.Combine(plugins, name));
                foreach (string file in Directory.GetFiles(Path.Combine(shipped, name)))
                {
                    File.Copy(file, Path.Combine(plugins, name, Path.GetFileName(file)));
                }
            }

            using (DataStoreManager store = SQLiteDataStoreManager.CreateDataStoreManager(Path.Combine(folder, "Data")))
            {
                var model = new Model(new Dictionary<string, object>());
                var view = new View();
                var controllersByName = new Dictionary<string, IController>();
                var loader = new DataSourcePluginLoader(model, view, controllersByName);
                var licensing = new LicensingController(loader);
                // The licensing controller receives the loader and comes last in the list, after
                // the controllers that plug-ins join.
                var controllers = new List<IController> { new ThreadingController(), new ClosureController(), new PageController(), new RefreshController(), new ItemsTabController(store), new SyncFileController(), licensing };
                foreach (IController controller in controllers)
                {
                    controller.Init(model, view, controllersByName);
                    // Each controller is registered only after its own Init, so during Init a
                    // controller finds in controllersByName only the controllers listed before it.
                    controllersByName[controller.Name] = controller;
                }
                try
                {
                    // Plug-ins are loaded only once every controller is registered in
                    // controllersByName, the same dictionary the loader was built with.
                    loader.Init(store, plugins);
                    Assert.Equal(4, loader.LoadedPlugins.Count);
                    var watch = Stopwatch.StartNew();
                    // Waits until the Roughneck module licence stops being valid, pumping Windows
                    // messages every 10 ms for at most 3 seconds. After the timeout the loop
                    // simply ends and the asserts below decide.
                    while (licensing.IsModuleLicenseValid("Roughneck") && watch.ElapsedMilliseconds < 3000)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }

                    var pageController = (PageController)controllersByName[PageController.NAME];
                    foreach (IDataSourcePlugin plugin in loader.LoadedPlugins.Values)
                    {
                        Assert.False(licensing.IsModuleLicenseValid(plugin.Name));
                        Assert.True(pageController.ContainsPage(plugin.PageKey), plugin.Name);
                        // Activating an unlicensed plug-in's page is refused, and the active page
                        // falls back to HOME_PAGE_KEY.
                        pageController.ActivePageKey = plugin.PageKey;
                        Assert.Equal(PageController.HOME_PAGE_KEY, pageController.ActivePageKey);
                    }
                    // A page that no plug-in owns shows that the refusal applies to plug-in pages
                    // only, not to page switching in general.
                    pageController.AddNoIconPage(new Page { Key = "OtherPage", Caption = "Other", ContentControl = new Panel() });
                    pageController.ActivePageKey = "OtherPage";
                    Assert.Equal("OtherPage", pageController.ActivePageKey);
                }
                finally
                {
                    // The loader is disposed first, then the controllers in the reverse of their
                    // creation order.
                    loader.Dispose();
                    for (int i = controllers.Count - 1; i >= 0; i--)
                    {
                        controllers[i].Dispose();
                    }
                }
            }
        }
    }
}
