using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.softwarekey.Client.Licensing;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Updater;
using Xunit;
using View = Teldera.UI.Framework.View;

namespace Teldera.Tests
{
    /// <summary>
    /// The jobs of the controllers that Teldera.Application's ApplicationController creates, run
    /// through the controllers as it joins them (windows under Xvfb).
    /// </summary>
    [Collection("WinForms")]
    public class ControllersTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaControllersTests_" + Guid.NewGuid().ToString("N"));

        public ControllersTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        private static IDictionary<string, IController> InitController(IController controller, Model model, View view, IDictionary<string, IController> controllers = null)
        {
            controllers = controllers ?? new Dictionary<string, IController>();
            controller.Init(model, view, controllers);
            controllers[controller.Name] = controller;
            return controllers;
        }

        [Fact]
        public void ApplicationControllerCreatesAndOrdersTheStartUpControllers()
        {
            Type type = Type.GetType("Teldera.Application.ApplicationController, Teldera.Application", true);
            object applicationController = Activator.CreateInstance(type, new UpdateController());
            DataStoreManager dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(folder);
            IList<IController> controllers = null;
            try
            {
                type.GetField("dataStoreManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(applicationController, dataStoreManager);
                type.GetMethod("CreateObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(applicationController, null);

                controllers = (IList<IController>)type.GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(applicationController);
                List<string> names = controllers.Select(c => c.Name).ToList();
                foreach (string name in new[] { WindowStateController.NAME, RefreshController.NAME, SidebarSettingsController.NAME, SendLogController.NAME, ClosureController.NAME, ApplicationUiController.NAME })
                {
                    Assert.Contains(name, names);
                }

                // Every controller comes after the ones it depends on.
                foreach (IController controller in controllers)
                {
                    foreach (string dependency in controller.DependencyControllers)
                    {
                        Assert.True(names.IndexOf(dependency) < names.IndexOf(controller.Name), controller.Name + " before " + dependency);
                    }
                }

                // The sidebar settings initialized the model: expanded and docked on the right.
                var model = (Model)type.GetField("model", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(applicationController);
                Assert.True(model.Sidebar.IsExpanded);
                Assert.Equal(ApplicationBarEdge.Right, model.Sidebar.DockEdge);
            }
            finally
            {
                for (int i = controllers == null ? -1 : controllers.Count - 1; i >= 0; i--)
                {
                    controllers[i].Dispose();
                }

                dataStoreManager.Dispose();
            }
        }

        [Fact]
        public void DockSidebarMenuUndocksAndDocksTheShownSidebar()
        {
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            var controller = new WindowStateController();
            InitController(controller, model, view);
            model.Sidebar.initialize(true, true, ApplicationBarEdge.Right);

            view.SidebarSliver.Show();
            Application.DoEvents();
            try
            {
                Assert.True(view.Sidebar.Visible);
                Assert.True(view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Checked);

                view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.PerformClick();
                Assert.False(model.Sidebar.IsDocked);
                Assert.Null(model.Sidebar.DockEdge);
                Assert.False(view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Checked);

                view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.PerformClick();
                Assert.True(model.Sidebar.IsDocked);
                Assert.Equal(ApplicationBarEdge.Right, model.Sidebar.DockEdge);

                // Collapsing the docked sidebar hides it; expanding shows it again.
                model.Sidebar.IsExpanded = false;
                Assert.False(view.Sidebar.Visible);
                model.Sidebar.IsExpanded = true;
                Assert.True(view.Sidebar.Visible);
            }
            finally
            {
                controller.Dispose();
                view.Sidebar.Hide();
                view.SidebarSliver.Hide();
            }
        }

        [Fact]
        public void F5InTheSidebarRaisesRefresh()
        {
            var view = new View();
            var controller = new RefreshController();
            InitController(controller, new Model(new Dictionary<string, object>()), view);
            int refreshes = 0;
            controller.Refresh += (sender, e) => refreshes++;

            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view.Sidebar, new object[] { new KeyEventArgs(Keys.F5) });

            Assert.Equal(1, refreshes);
            Assert.True(view.Sidebar.KeyPreview);
        }

        [Fact]
        public void SidebarSettingsAreSavedAndRestored()
        {
            var viewSettings = new Dictionary<string, object>();
            var model = new Model(viewSettings);
            var view = new View();
            var controller = new SidebarSettingsController();
            InitController(controller, model, view);
            model.Sidebar.DockEdge = ApplicationBarEdge.Left;
            model.Sidebar.IsExpanded = false;
            controller.Dispose();

            var restored = new Model(model.ViewSettings);
            InitController(new SidebarSettingsController(), restored, new View());

            Assert.Equal(ApplicationBarEdge.Left, restored.Sidebar.DockEdge);
            Assert.False(restored.Sidebar.IsExpanded);
            Assert.True(restored.Sidebar.IsDocked);
        }

        [Fact]
        public void SendLogCollectsTheLogFiles()
        {
            string logs = Path.Combine(folder, "Log");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "Teldera.log"), "first line");
            File.WriteAllText(Path.Combine(logs, "Teldera.log.1"), "older");

            string zipPath = SendLogController.CollectLogs(logs, Path.Combine(folder, "out"));

            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                Assert.Equal(new[] { "Teldera.log", "Teldera.log.1" }, archive.Entries.Select(e => e.Name).OrderBy(n => n));
                using (var reader = new StreamReader(archive.GetEntry("Teldera.log").Open()))
                {
                    Assert.Equal("first line", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void LicensingStandInRefusesEveryLicence()
        {
            string full = Path.Combine(folder, "full.lic");
            File.WriteAllText(full, "<License />");
            var fullLicense = new FullClientLicense(full, 13947);
            Assert.False(fullLicense.LoadFile());
            Assert.False(fullLicense.IsValid());
            Assert.False(fullLicense.ActivateOnline(1234, "code"));
            Assert.Equal("<License />", File.ReadAllText(full));

            var trial = new TrialClientLicense(Path.Combine(folder, "none.lic"), Path.Combine(folder, "trial.lic"), new[] { Path.Combine(folder, "alias.lic") });
            Assert.False(trial.LoadFile());
            Assert.False(trial.CreateFreshTrial());
            Assert.False(trial.IsValid());
            Assert.False(File.Exists(Path.Combine(folder, "trial.lic")));
            Assert.NotNull(((License)trial).LastError);
        }
    }
}
