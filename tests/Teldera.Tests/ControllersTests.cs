/*
 * Exercises the UI controllers by initializing each one against a Model and a View, either singly
 * through InitController or all together through ApplicationController's private CreateObjects,
 * which is reached by reflection. Each test builds its own objects and drives them through menu
 * clicks, property changes or control events. It then checks the model, the view or the data
 * store. Work that a controller finishes later is awaited with Pump, which runs the Windows Forms
 * message loop until a condition holds or a timeout passes. Every instance gets a fresh temporary
 * folder, created in the constructor and deleted in Dispose, which holds the SQLite stores and log
 * files.
 */
extern alias application;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.softwarekey.Client.Licensing;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Entities;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.Updater;
using Teldera.Utility;
using Xunit;
using View = Teldera.UI.Framework.View;
using ApplicationController = application::Teldera.Application.ApplicationController;

namespace Teldera.Tests
{
    /// <summary>
    /// The jobs of the controllers that Teldera.Application's ApplicationController creates, run
    /// through the controllers as it joins them (windows under Xvfb).
    /// </summary>
    public class ControllersTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so the GUID in "N" form (32 hex
        /// digits, no hyphens) gives every test its own folder, and tests never share a store or
        /// log files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaControllersTests_" + Guid.NewGuid().ToString("N"));

        public ControllersTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // An IOException, such as one from a file still in use, is ignored so that cleanup
            // never turns a test that passed into a failure; the folder may then stay behind in
            // the temp path.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Polls done about every 10 ms, calling DoEvents each time so that queued window messages
        /// and callbacks run on this thread. With the default 5000 ms this is at most about 500
        /// rounds. It returns quietly on timeout and never throws, so the Assert that follows each
        /// call reports the failure.
        /// </summary>
        private static void Pump(Func<bool> done, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Joins a controller the way the application does: Init receives the shared dictionary,
        /// and only afterwards is the controller registered under its Name. Later controllers
        /// initialized with the same dictionary can therefore find it, but it cannot find itself
        /// during its own Init. Passing null starts a new dictionary, which is returned for
        /// chaining.
        /// </summary>
        private static IDictionary<string, IController> InitController(IController controller, Model model, View view, IDictionary<string, IController> controllers = null)
        {
            controllers = controllers ?? new Dictionary<string, IController>();
            controller.Init(model, view, controllers);
            // The indexer overwrites an entry with the same Name, so initializing two controllers
            // of one kind keeps only the last.
            controllers[controller.Name] = controller;
            return controllers;
        }

        [Fact]
        public void ApplicationControllerCreatesAndOrdersTheStartUpControllers()
        {
            var applicationController = new ApplicationController(new UpdateController());
            Type type = typeof(ApplicationController);
            DataStoreManager dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(folder);
            IList<IController> controllers = null;
            try
            {
                // The private store field is set before CreateObjects runs, so the controllers it
                // creates work on the store in this test's temporary folder.
                type.GetField("dataStoreManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(applicationController, dataStoreManager);
                type.GetMethod("CreateObjects", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(applicationController, null);

                // The private list is read in the order CreateObjects left it, which is the order
                // the dependency check below relies on.
                controllers = (IList<IController>)type.GetField("controllers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(applicationController);
                List<string> names = controllers.Select(c => c.Name).ToList();
                // Only these six names must be present; the list may hold other controllers as
                // well.
                foreach (string name in new[] { WindowStateController.NAME, RefreshController.NAME, SidebarSettingsController.NAME, SendLogController.NAME, ClosureController.NAME, SyncFileController.NAME })
                {
                    Assert.Contains(name, names);
                }

                // Every controller comes after the ones it depends on.
                foreach (IController controller in controllers)
                {
                    foreach (string dependency in controller.DependencyControllers)
                    {
                        // IndexOf returns -1 for a name that is not in the list, so only the
                        // relative order of listed controllers is checked here.
                        Assert.True(names.IndexOf(dependency) < names.IndexOf(controller.Name), controller.Name + " after " + dependency);
                    }
                }

                // The sidebar settings initialized the model: expanded and docked on the right.
                var model = (Model)type.GetField("model", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(applicationController);
                Assert.True(model.Sidebar.IsExpanded);
                Assert.Equal(ApplicationBarEdge.Right, model.Sidebar.DockEdge);
            }
            finally
            {
                // Disposes in reverse creation order, so a controller is released before those it
                // depends on. If CreateObjects threw before the list was read, controllers is
                // null, the loop starts at -1 and does nothing.
                for (int i = controllers == null ? -1 : controllers.Count - 1; i >= 0; i--)
                {
                    controllers[i].Dispose();
                }

                // The store is disposed last, after every controller that may still use it.
                dataStoreManager.Dispose();
            }
        }

        [Fact]
        public void DockSidebarMenuUndocksAndDocksTheShownSidebar()
        {
            // An empty view-settings dictionary gives the model default values until initialize
            // sets the sidebar state below.
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            var controller = new WindowStateController();
            InitController(controller, model, view);
            // Sets the sidebar expanded and docked on the right edge; the first assertions expect
            // the dock menu item to start checked from this state.
            model.Sidebar.initialize(true, true, ApplicationBarEdge.Right);

            view.SidebarSliver.Show();
            // Showing the sliver makes the sidebar appear only through window messages, so the
            // test waits until Visible turns true.
            Pump(() => view.Sidebar.Visible);
            try
            {
                Assert.True(view.Sidebar.Visible);
                Assert.True(view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Checked);

                // The first click undocks: IsDocked becomes false, DockEdge becomes null and the
                // check mark is cleared.
                view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.PerformClick();
                Assert.False(model.Sidebar.IsDocked);
                Assert.Null(model.Sidebar.DockEdge);
                Assert.False(view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.Checked);

                // The second click docks again, and the edge comes back as Right, the edge used
                // before undocking.
                view.Sidebar.MenuItems.DockSidebarToolStripMenuItem.PerformClick();
                Assert.True(model.Sidebar.IsDocked);
                Assert.Equal(ApplicationBarEdge.Right, model.Sidebar.DockEdge);

                // Collapsing the docked sidebar hides it; expanding shows it again.
                model.Sidebar.IsExpanded = false;
                // Visibility follows IsExpanded at once, without pumping messages.
                Assert.False(view.Sidebar.Visible);
                model.Sidebar.IsExpanded = true;
                Assert.True(view.Sidebar.Visible);
            }
            finally
            {
                controller.Dispose();
                // Both windows are hidden so that no form stays on screen after the test.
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

            // OnKeyDown is protected, so it is called through reflection to deliver F5 to the
            // sidebar without real keyboard input.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view.Sidebar, new object[] { new KeyEventArgs(Keys.F5) });

            // Each key press raises Refresh exactly once. KeyPreview must be true so that the form
            // receives keys before its focused child control does.
            Assert.Equal(1, refreshes);
            Assert.True(view.Sidebar.KeyPreview);
        }

        [Fact]
        public void AutoStartMenuWritesTheShortcutAndRemovesItAgain()
        {
            var view = new View();
            var controller = new AutoStartTelderaMenuController();
            InitController(controller, new Model(new Dictionary<string, object>()), view);
            ToolStripMenuItem item = view.Sidebar.MenuItems.AutoStartTelderaMenuItem;
            // The starting state depends on whether the shortcut already exists on the machine, so
            // each click is checked as a toggle from that state. Two clicks restore the original
            // state and leave the shortcut as it was found.
            bool before = item.Checked;
            try
            {
                item.PerformClick();
                // The shortcut file at SHORT_CUT_PATH exists exactly when the menu item is
                // checked.
                Assert.Equal(!before, File.Exists(ApplicationPaths.SHORT_CUT_PATH));
                Assert.Equal(!before, item.Checked);
                item.PerformClick();
                Assert.Equal(before, File.Exists(ApplicationPaths.SHORT_CUT_PATH));
            }
            finally
            {
                controller.Dispose();
            }
        }

        [Fact]
        public void SidebarSettingsAreSavedAndRestored()
        {
            // This dictionary is where the settings are kept between the two models.
            var viewSettings = new Dictionary<string, object>();
            var model = new Model(viewSettings);
            var view = new View();
            var controller = new SidebarSettingsController();
            InitController(controller, model, view);
            model.Sidebar.DockEdge = ApplicationBarEdge.Left;
            model.Sidebar.IsExpanded = false;
            // The values are read back only after this Dispose, in a new model built on the same
            // ViewSettings, so the first controller must have stored them by the time it is
            // disposed.
            controller.Dispose();

            var restored = new Model(model.ViewSettings);
            InitController(new SidebarSettingsController(), restored, new View());

            Assert.Equal(ApplicationBarEdge.Left, restored.Sidebar.DockEdge);
            Assert.False(restored.Sidebar.IsExpanded);
            // The restored sidebar counts as docked because a dock edge was saved.
            Assert.True(restored.Sidebar.IsDocked);
        }

        [Fact]
        public void SendLogCollectsTheLogFiles()
        {
            // The log folder is a copy made in the test folder, holding a current log and one
            // rotated log.
            string logs = Path.Combine(folder, "Log");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "Teldera.log"), "first line");
            File.WriteAllText(Path.Combine(logs, "Teldera.log.1"), "older");

            // CollectLogs packs the log folder into a zip archive inside the given output folder
            // and returns the archive's path.
            string zipPath = SendLogController.CollectLogs(logs, Path.Combine(folder, "out"));

            using (var archive = new ZipArchive(File.OpenRead(zipPath)))
            {
                // Names are sorted before comparing, so the order of entries in the archive does
                // not matter; both the current and the rotated log must be included.
                Assert.Equal(new[] { "Teldera.log", "Teldera.log.1" }, archive.Entries.Select(e => e.Name).OrderBy(n => n));
                using (var reader = new StreamReader(archive.GetEntry("Teldera.log").Open()))
                {
                    Assert.Equal("first line", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void LibraryListsAndSearchesTheStoresFiles()
        {
            DataStoreManager dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(folder);
            var view = new View();
            var controller = new ItemsTabController(dataStoreManager);
            try
            {
                // Four items go in: three files and one mail, so the file list and the mail list
                // can each be checked.
                dataStoreManager.Item.CreateItems(new[]
                {
                    Item.CreateItem("1", "Test", ItemType.File, "/a", "report.doc", "ann", DateTime.Now, null),
                    Item.CreateItem("2", "Test", ItemType.File, "/b", "budget.xls", "bob", DateTime.Now, null),
                    Item.CreateItem("3", "Test", ItemType.File, "/c", "old report.txt", "ann", DateTime.Now, null),
                    Item.CreateItem("4", "Test", ItemType.Mail, "/d", "report mail", "ann", DateTime.Now, null)
                });
                // Reading Handle creates the sidebar's native window before the controller is
                // initialized; the variable itself is not used.
                IntPtr handle = view.Sidebar.Handle;
                // Model(null) gives the model no view settings.
                InitController(controller, new Model(null), view);

                controller.ShowAllItems("All items", null, true);
                // The list fills in later, so the test pumps until it holds all three file items;
                // the mail is not among them.
                Pump(() => controller.FileItemsView.DataSource.Count == 3);
                Assert.Equal(3, controller.FileItemsView.DataSource.Count);

                // The search box is reached through the parent chain: the file view's grandparent
                // is the ItemsTabControl.
                var searchBox = ((ItemsTabControl)controller.FileItemsView.Parent.Parent).SearchTextBox;
                // Setting RealText starts the search. Two of the file names contain "report"; the
                // mail that contains it is left out because this list shows files.
                searchBox.GhostIconTextBox.RealText = "report";
                Pump(() => controller.FileItemsView.DataSource.Count == 2);
                Assert.Equal(new[] { "old report.txt", "report.doc" }, controller.FileItemsView.DataSource.Select(i => i.DataStoreItem.Description).OrderBy(n => n));

                // A filter restricts the list to the items it matches.
                searchBox.GhostIconTextBox.RealText = string.Empty;
                // An Equal query on Name matches exactly one file, so the list shrinks to a single
                // item.
                controller.ShowItems(new Teldera.Search.SimpleSearchQuery(Teldera.Search.ItemProperty.Name, Teldera.Search.ComparisonType.Equal, "budget.xls"), "Budget", null, null, null, true);
                Pump(() => controller.FileItemsView.DataSource.Count == 1);
                Assert.Equal("budget.xls", controller.FileItemsView.DataSource.Single().DataStoreItem.Description);

                // The mail list shows the store's mails.
                controller.ShowItems(null, "Mails", null, null, null, true, ItemType.Mail);
                Pump(() => controller.MailItemsView.DataSource.Count == 1);
                Assert.Equal("report mail", controller.MailItemsView.DataSource.Single().DataStoreItem.Description);
            }
            finally
            {
                controller.Dispose();
                view.Sidebar.Dispose();
                dataStoreManager.Dispose();
            }
        }

        [Fact]
        public void TagsPageListsAndFiltersTheTags()
        {
            DataStoreManager dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(folder);
            var view = new View();
            var model = new Model(null);
            try
            {
                dataStoreManager.Tag.CreateTags(new[] { new Tag("alpha"), new Tag("beta"), new Tag("alphabet") });
                var pageController = new PageController();
                // PageController is initialized first, and the same dictionary is passed to
                // ItemsTabController and then TagsPageController, so each later controller can
                // find the ones before it by name.
                IDictionary<string, IController> controllers = InitController(pageController, model, view);
                InitController(new ItemsTabController(dataStoreManager), model, view, controllers);
                var tagsPageController = new TagsPageController(dataStoreManager);
                InitController(tagsPageController, model, view, controllers);

                // TagsPageController registers its page under its NAME during Init; the three tags
                // are listed at once, with no pumping.
                Page page = pageController.GetPage(TagsPageController.NAME);
                Assert.NotNull(page);
                var pageView = (TagsPageView)page.ContentControl;
                Assert.Equal(3, pageView.TagListView.DataSource.Count);

                // "alpha" matches alpha and alphabet but not beta, so two tags remain.
                pageView.SearchTextBox.GhostIconTextBox.RealText = "alpha";
                Pump(() => pageView.TagListView.DataSource.Count == 2);
                Assert.Equal(new[] { "alpha", "alphabet" }, pageView.TagListView.DataSource.Select(t => t.Tag.Name).OrderBy(n => n));

                // A tag created in the store appears when it matches the filter.
                dataStoreManager.Tag.CreateTag(new Tag("alpha2"));
                // A tag added to the store after the filter was set still reaches the view, and
                // because alpha2 matches, the count grows to 3.
                Pump(() => pageView.TagListView.DataSource.Count == 3);
                Assert.Equal(3, pageView.TagListView.DataSource.Count);

                pageController.ActivePageKey = TagsPageController.NAME;
                Assert.Equal(TagsPageController.NAME, pageController.ActivePageKey);

                // Removing the shown page goes back to the home page.
                tagsPageController.Dispose();
                Assert.Equal(PageController.HOME_PAGE_KEY, pageController.ActivePageKey);
            }
            finally
            {
                view.Sidebar.Dispose();
                dataStoreManager.Dispose();
            }
        }

        [Fact]
        public void SelectedTagsListTheItemsAttachedToAllOfThem()
        {
            DataStoreManager dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(folder);
            var view = new View();
            var model = new Model(null);
            try
            {
                // Three files go in. The tag work is attached to report and budget, and finance
                // only to budget, so each selection below gives a different set.
                Item report = Item.CreateItem("1", "Test", ItemType.File, "/a", "report.doc", "ann", DateTime.Now, null);
                Item budget = Item.CreateItem("2", "Test", ItemType.File, "/b", "budget.xls", "bob", DateTime.Now, null);
                dataStoreManager.Item.CreateItems(new[] { report, budget, Item.CreateItem("3", "Test", ItemType.File, "/c", "notes.txt", "ann", DateTime.Now, null) });
                Tag work = new Tag("work"), finance = new Tag("finance");
                dataStoreManager.Tag.CreateTags(new[] { work, finance });
                dataStoreManager.ItemTag.AttachItemsToTags(new[] { report, budget }, new List<Tag> { work });
                dataStoreManager.ItemTag.AttachItemToTag(budget, finance);
                IntPtr handle = view.Sidebar.Handle;
                var pageController = new PageController();
                IDictionary<string, IController> controllers = InitController(pageController, model, view);
                var itemsTabController = new ItemsTabController(dataStoreManager);
                InitController(itemsTabController, model, view, controllers);
                InitController(new TagsPageController(dataStoreManager), model, view, controllers);
                TagListView tagList = ((TagsPageView)pageController.GetPage(TagsPageController.NAME).ContentControl).TagListView;
                // Joins the sorted file names with commas, so a whole list can be compared as one
                // string.
                Func<string> shown = () => string.Join(",", itemsTabController.FileItemsView.DataSource.Select(i => i.DataStoreItem.Description).OrderBy(n => n));
                // The tags page is made active before any tag is selected.
                pageController.ActivePageKey = TagsPageController.NAME;

                // Selecting work lists the two files attached to it.
                tagList.SelectedItems.Add(new TagViewItem(work));
                Pump(() => shown() == "budget.xls,report.doc");
                Assert.Equal("budget.xls,report.doc", shown());

                // With two tags selected, only files attached to both remain: budget is the one
                // carrying work and finance.
                tagList.SelectedItems.Add(new TagViewItem(finance));
                Pump(() => shown() == "budget.xls");
                Assert.Equal("budget.xls", shown());

                // Clearing the selection removes the filter, and all three files are shown again.
                tagList.SelectedItems.Clear();
                Pump(() => shown() == "budget.xls,notes.txt,report.doc");
                Assert.Equal("budget.xls,notes.txt,report.doc", shown());
            }
            finally
            {
                view.Sidebar.Dispose();
                dataStoreManager.Dispose();
            }
        }

        [Fact]
        public void UpdatingTabShowsAndSavesTheSilentUpdateSetting()
        {
            // SilentUpdate starts false, so the dialog should open with the prompt option chosen.
            var updateController = new UpdateController { SilentUpdate = false };
            var view = new View();
            InitController(new TelderaUpdaterConfigController(updateController), new Model(null), view);
            // Finds the tab whose text is "Updating", its single group box and that box's radio
            // buttons; Single throws if more than one tab or group box matches.
            List<RadioButton> radios = view.OptionsDialog.TabControl.TabPages.Cast<TabPage>().Single(p => p.Text == "Updating")
                .Controls.OfType<GroupBox>().Single().Controls.OfType<RadioButton>().ToList();
            RadioButton silent = radios.Single(r => r.Text.StartsWith("Silent"));
            RadioButton prompt = radios.Single(r => r.Text.StartsWith("Prompt"));
            try
            {
                // Showing the dialog loads the current setting into the radio buttons.
                view.OptionsDialog.Show();
                Assert.True(prompt.Checked);
                Assert.False(silent.Checked);

                silent.Checked = true;
                // DialogResult is set to OK before Hide, and the new choice is expected to be
                // saved by the time Hide returns.
                view.OptionsDialog.DialogResult = DialogResult.OK;
                view.OptionsDialog.Hide();
                Assert.True(updateController.SilentUpdate);
            }
            finally
            {
                view.OptionsDialog.Dispose();
            }
        }
    }
}
