/*
 * Tests the plug-in install utility, the data-source plug-in loader and two upload dialogs against
 * the install utility's plug-ins folder. The constructor empties that folder before each test, and
 * each test instance gets its own temporary work folder. MakeSource builds a plug-in folder from a
 * manifest and a copy of this test assembly, and MakePackage zips that folder into a package. The
 * copied assembly carries TestPlugin and TestPluginInstaller, so the loader and the installer run
 * code defined in this file. Dispose releases the shared View's forms and deletes the work folder.
 */
namespace Teldera.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.IO.Compression;
    using System.Threading;
    using System.Windows.Forms;
    using Teldera.DataStore;
    using Teldera.DataStore.SQLite;
    using Teldera.Plugin;
    using Teldera.Plugin.DataSource;
    using Teldera.Plugin.Uploader;
    using Teldera.PluginInstallUtility;
    using Teldera.UI.Framework;
    using Teldera.Utility;
    using Xunit;
    using Teldera.UI.Controllers.PageModule;
    using InstallUtility = Teldera.PluginInstallUtility.PluginInstallUtility;
    using View = Teldera.UI.Framework.View;

    /// <summary>
    /// DisableParallelization keeps this collection from running beside any other. Every test here
    /// deletes and rebuilds the shared plug-ins folder, so a parallel test would race on it.
    /// </summary>
    [CollectionDefinition("Plugins", DisableParallelization = true)]
    public class PluginsCollection
    {
    }

    /// <summary>
    /// The plug-in install utility, the loader and the uploader's dialogs, on the plug-ins folder beside
    /// the test assembly (one class, so that nothing else runs on that folder meanwhile), with no other
    /// test's windows open beside its own.
    /// </summary>
    [Collection("Plugins")]
    public class PluginLoadingTests : IDisposable
    {
        /// <summary>
        /// {0} is the manifest version and {1} the installer type name. Assembly names the copied
        /// test assembly, and Plugin names TestPlugin below. The tests expect an installer of " "
        /// or "" to make the manifest invalid.
        /// </summary>
        private const string MANIFEST =
            "<PluginInfo Version=\"{0}\" Assembly=\"Teldera.Tests.dll\" Type=\"DataSource\" Plugin=\"Teldera.Tests.TestPlugin\"" +
            " Installer=\"{1}\" Name=\"TestPlugin\" Description=\"A plug-in of the tests\" Icon=\"TestPlugin.ico\" />";

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes. That makes the folder unique per test
        /// instance, so files left by one test never reach another.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "TelderaPluginTests_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with an empty plug-ins
        /// folder. The recursive delete removes plug-ins and packages left by earlier tests or
        /// runs.
        /// </summary>
        public PluginLoadingTests()
        {
            if (Directory.Exists(InstallUtility.PLUGINS_FOLDER))
            {
                Directory.Delete(InstallUtility.PLUGINS_FOLDER, true);
            }
            Directory.CreateDirectory(InstallUtility.PLUGINS_FOLDER);
        }

        /// <summary>
        /// The plug-ins folder is left as it is here, because the next test's constructor clears
        /// it.
        /// </summary>
        public void Dispose()
        {
            view.SidebarSliver.Dispose();
            view.Sidebar.Dispose();
            view.OptionsDialog.Dispose();
            view.SystemTrayItems.Icon.Dispose();
            if (Directory.Exists(work))
            {
                Directory.Delete(work, true);
            }
        }

        /// <summary>
        /// One View per test, shared by the loader, the plug-ins it initializes and the progress
        /// controller. Dispose releases it.
        /// </summary>
        private readonly View view = new View();

        /// <summary>
        /// Each call opens the store in the same Data folder under this test's work folder. Two
        /// successive stores therefore see the same data, which PluginStatusIsKeptAcrossStarts
        /// relies on.
        /// </summary>
        private DataStoreManager OpenStore()
        {
            return SQLiteDataStoreManager.CreateDataStoreManager(Path.Combine(work, "Data"));
        }

        private DataSourcePluginLoader StartLoader(DataStoreManager store)
        {
            var loader = new DataSourcePluginLoader(new Model(null), view, new Dictionary<string, IController>());
            // The loader scans ApplicationPaths.PluginsFolder during Init. The loader test expects
            // that folder to hold the Installed path the install utility writes to.
            loader.Init(store, ApplicationPaths.PluginsFolder);
            return loader;
        }

        /// <summary>
        /// Runs the message loop in 10 ms steps until done returns true or 3000 ms pass. A timeout
        /// does not fail the test; the caller's next assertions catch it.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A plug-in source folder: the manifest and the plug-in assembly (this test assembly).
        /// </summary>
        private string MakeSource(string version = "1.0.0", string installer = "Teldera.Tests.TestPluginInstaller")
        {
            string source = Path.Combine(work, "TestPlugin");
            Directory.CreateDirectory(source);
            // The manifest path is built by plain concatenation, not Path.Combine, the same way
            // every check in this class builds it.
            File.WriteAllText(source + Constants.Manifest.ManifestFileName, string.Format(MANIFEST, version, installer));
            // Overwrites, because a test may build the source several times. The loader finds the
            // plug-in types under the manifest's Assembly name.
            File.Copy(typeof(PluginLoadingTests).Assembly.Location, Path.Combine(source, "Teldera.Tests.dll"), true);
            return source;
        }

        private string MakePackage(string source, string folder)
        {
            string package = Path.Combine(folder, "TestPlugin" + Constants.Manifest.PackageExtension);
            // File.Delete does nothing when the package is absent. CreateFromDirectory throws if
            // the package already exists, so the old one must go first.
            File.Delete(package);
            ZipFile.CreateFromDirectory(source, package);
            // Removing the source lets the next MakeSource start from an empty folder.
            Directory.Delete(source, true);
            return package;
        }

        private static string Installed
        {
            get { return Path.Combine(InstallUtility.PLUGINS_FOLDER, "TestPlugin"); }
        }

        [Fact]
        public void InstallFromSourceFolderPutsThePluginIntoItsFolder()
        {
            Assert.True(InstallUtility.InstallPluginFromSourceFolder(MakeSource()).Succeeded);
            Assert.True(File.Exists(Installed + Constants.Manifest.ManifestFileName));
            Assert.True(File.Exists(Path.Combine(Installed, "Teldera.Tests.dll")));
        }

        /// <summary>
        /// First installs 1.0.0. The test then expects the same version to be refused and 1.1.0 to
        /// replace it, which the re-read manifest version confirms.
        /// </summary>
        [Fact]
        public void InstallFromPackageUnpacksItAndUpgradesOnlyToANewerVersion()
        {
            Assert.True(InstallUtility.InstallPlugin(MakePackage(MakeSource(), work), false, true, false).Succeeded);
            Assert.True(File.Exists(Path.Combine(Installed, "Teldera.Tests.dll")));

            Assert.False(InstallUtility.InstallPlugin(MakePackage(MakeSource(), work), false, true, false).Succeeded);
            Assert.True(InstallUtility.InstallPlugin(MakePackage(MakeSource("1.1.0"), work), false, true, false).Succeeded);
            Assert.Equal("1.1.0", new ManifestReader().DeserializeManifest(Installed + Constants.Manifest.ManifestFileName).Version);
        }

        [Fact]
        public void PackageWithoutAValidManifestIsRefused()
        {
            // A whitespace installer name is expected to make the install fail without creating
            // the plug-in folder.
            string package = MakePackage(MakeSource(installer: " "), work);
            Assert.False(InstallUtility.InstallPlugin(package, false, true, false).Succeeded);
            Assert.False(Directory.Exists(Installed));
        }

        [Fact]
        public void UninstallRemovesThePluginFolder()
        {
            InstallUtility.InstallPluginFromSourceFolder(MakeSource());
            Assert.True(InstallUtility.UninstallPlugin(Installed, false).Succeeded);
            Assert.False(Directory.Exists(Installed));
        }

        [Fact]
        public void UninstallAllRemovesEveryPluginButKeepsPackages()
        {
            InstallUtility.InstallPluginFromSourceFolder(MakeSource());
            // The package is written into the plug-ins folder itself. UninstallAllPlugins is
            // expected to remove every subfolder but leave this file.
            string package = MakePackage(MakeSource(), InstallUtility.PLUGINS_FOLDER);
            InstallUtility.UninstallAllPlugins();
            Assert.Empty(Directory.GetDirectories(InstallUtility.PLUGINS_FOLDER));
            Assert.True(File.Exists(package));
        }

        [Fact]
        public void MetadataOfAPackageTellsWhetherItsPluginIsInstalled()
        {
            // The package lies in the plug-ins folder, so metadata is expected under the manifest
            // name with the package as its source. It should report the plug-in as installed only
            // after InstallPlugin.
            string package = MakePackage(MakeSource(), InstallUtility.PLUGINS_FOLDER);
            var metadata = InstallUtility.ParseAllPluginsMetadata()["TestPlugin"];
            Assert.Equal(package, metadata.InstallationSource);
            Assert.Equal("Teldera.Tests.TestPlugin", metadata.Info.Plugin);
            Assert.False(metadata.IsPluginInstalled);

            InstallUtility.InstallPlugin(package, false, true, false);
            Assert.True(InstallUtility.ParseAllPluginsMetadata()["TestPlugin"].IsPluginInstalled);
        }

        [Fact]
        public void LoaderFindsAndLoadsThePluginOfEachFolderWithAValidManifest()
        {
            InstallUtility.InstallPluginFromSourceFolder(MakeSource());
            string broken = Path.Combine(ApplicationPaths.PluginsFolder, "Broken");
            Directory.CreateDirectory(broken);
            // Broken has an empty installer. Corrupt has a valid manifest but a text file where
            // the assembly should be. The loader is expected to skip both and load only
            // TestPlugin.
            File.WriteAllText(broken + Constants.Manifest.ManifestFileName, string.Format(MANIFEST, "1.0.0", ""));
            string corrupt = Path.Combine(ApplicationPaths.PluginsFolder, "Corrupt");
            Directory.CreateDirectory(corrupt);
            File.WriteAllText(corrupt + Constants.Manifest.ManifestFileName, string.Format(MANIFEST, "1.0.0", "Teldera.Tests.TestPluginInstaller"));
            File.WriteAllText(Path.Combine(corrupt, "Teldera.Tests.dll"), "not an assembly");

            using (DataStoreManager store = OpenStore())
            {
                // The loader is built here instead of through StartLoader because PluginLoaded
                // fires during Init. The handler must be attached before Init to see the event.
                var loader = new DataSourcePluginLoader(new Model(null), view, new Dictionary<string, IController>());
                var loaded = new List<IDataSourcePlugin>();
                loader.PluginLoaded += (sender, e) => loaded.Add(e.Plugin);
                loader.Init(store, ApplicationPaths.PluginsFolder);

                IDataSourcePlugin plugin = Assert.Single(loader.LoadedPlugins.Values);
                Assert.Same(plugin, Assert.Single(loaded));
                Assert.Equal("Teldera.Tests.TestPlugin", plugin.GetType().FullName);
                Assert.Equal("TestPlugin", plugin.Name);
                // Configured is true only if the loader called TestPlugin.Init.
                Assert.True(plugin.Configured);
                Assert.Single(loader.AllPlugins);
                Assert.Equal(Installed, loader.GetPluginDirectory("TestPlugin"));
            }
        }

        [Fact]
        public void PluginStatusIsKeptAcrossStarts()
        {
            InstallUtility.InstallPluginFromSourceFolder(MakeSource());
            using (DataStoreManager store = OpenStore())
            {
                var loader = StartLoader(store);
                Assert.Equal(PluginStatus.Enabled, loader.PluginStatuses["TestPlugin"]);
                // Toggling an enabled plug-in is expected to disable it and store that status. The
                // second loader below reads it back from the same store.
                loader.TogglePluginLoad(loader.AllPlugins["TestPlugin"], "TestPlugin");
                loader.Dispose();
            }
            using (DataStoreManager store = OpenStore())
            {
                var loader = StartLoader(store);
                Assert.Equal(PluginStatus.Disabled, loader.PluginStatuses["TestPlugin"]);
                // A disabled plug-in stays known in AllPlugins but is not loaded.
                Assert.Empty(loader.LoadedPlugins);
                Assert.True(loader.AllPlugins.ContainsKey("TestPlugin"));
            }
        }

        [Fact]
        public void LoaderUninstallRunsTheInstallUtilityAndForgetsThePlugin()
        {
            InstallUtility.InstallPluginFromSourceFolder(MakeSource());
            using (DataStoreManager store = OpenStore())
            {
                var loader = StartLoader(store);
                // Uninstalling goes by the plug-in's full type name, while PluginStatuses is keyed
                // by its manifest name.
                Assert.True(loader.UninstallPlugin("Teldera.Tests.TestPlugin", true));
                Assert.False(Directory.Exists(Installed));
                Assert.Empty(loader.LoadedPlugins);
                Assert.False(loader.PluginStatuses.ContainsKey("TestPlugin"));
            }
        }

        [Fact]
        public void WorkFlowDialogSortsFilesMailsAndAttachmentsIntoTheirRows()
        {
            using (var files = new TestWorkFlowDialogController())
            {
                // Two plain files are expected to give the File item type, one row each, and one
                // upload item per row.
                files.SetItems(new List<string> { "/tmp/a.txt", "/tmp/b.txt" });
                Assert.Equal(UploadItemType.File, files.Dialog.UploadItemType);
                Assert.Equal(2, files.Dialog[UploadItemType.File].ItemRows.Count);
                Assert.Equal(2, files.UploadItems.Count);
            }

            var mail = new MailItemInfo { Filename = "/tmp/m.msg", Subject = "Report", SenderEmailAddress = "ann@example.com" };
            mail.Attachments = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("a.pdf", "/tmp/x/a.pdf"),
                new KeyValuePair<string, string>("b.pdf", "/tmp/x/b.pdf")
            };
            using (var mails = new TestWorkFlowDialogController())
            {
                mails.SetItems(new List<MailItemInfo> { mail });
                WorkFlowDialog dialog = mails.Dialog;
                Assert.Single(dialog[UploadItemType.Email].ItemRows);
                Assert.Equal(2, dialog[UploadItemType.Attachment].ItemRows.Count);
                // With one mail and two attachments, the combined type is expected to hold 1 + 2 =
                // 3 rows.
                Assert.Equal(3, dialog[UploadItemType.EmailAndAttachment].ItemRows.Count);
                Assert.Equal("a.pdf", dialog[UploadItemType.Attachment].ItemRows[0].Name.Text);

                // Each flag starts opposite to its expected value, so the assertions fail if the
                // callback never runs.
                bool choicesShown = false, enabledBeforeChoice = true, enabledAfterChoice = false;
                // BeginInvoke defers the work until the Shown handler returns, so it runs inside
                // the modal dialog's message loop. It then picks the attachment type, unchecks
                // b.pdf and closes the dialog.
                dialog.Shown += (sender, e) => dialog.BeginInvoke(new MethodInvoker(() =>
                {
                    choicesShown = dialog.UploadChoicesShown;
                    enabledBeforeChoice = dialog.UploadBtn.Enabled;
                    dialog.UploadItemType = UploadItemType.Attachment;
                    enabledAfterChoice = dialog.UploadBtn.Enabled;
                    dialog[UploadItemType.Attachment].ItemRows[1].Upload.Checked = false;
                    dialog.Close();
                }));
                mails.ShowDialog(null);

                Assert.True(choicesShown);
                Assert.False(enabledBeforeChoice);
                Assert.True(enabledAfterChoice);
                // Only a.pdf stays checked, so exactly one upload item with its path is expected.
                Assert.Equal("/tmp/x/a.pdf", Assert.Single(mails.UploadItems).Path);
            }
        }

        [Fact]
        public void ProgressFormFollowsAnUploadToItsEnd()
        {
            var controller = new BaseProgressFormController();
            controller.Init(new Model(null), view, new Dictionary<string, IController>());
            view.Sidebar.Show();
            var item = new BaseUploadItem { Name = "a.txt", Destination = "Documents", CanBeCancelled = true };
            controller.AddUpload(item);
            // The form is expected to become visible only once the message loop handles the
            // pending messages.
            Pump(() => controller.ProgressForm.Visible);

            BaseUploadRow row = Assert.Single(controller.UploadRows);
            Assert.True(controller.ProgressForm.Visible);
            // While a cancellable upload is open, Close is expected to be disabled and the row to
            // offer Cancel.
            Assert.False(controller.ProgressForm.CloseButton.Enabled);
            Assert.True(row.CancelButton.Visible);

            // The status passes through Uploading at 60 percent before Complete. Complete is
            // expected to enable Close and hide Cancel at once, with no pumping.
            item.Status = UploadStatus.Uploading;
            item.PercentDone = 60;
            item.Status = UploadStatus.Complete;
            Assert.True(controller.ProgressForm.CloseButton.Enabled);
            Assert.False(row.CancelButton.Visible);

            controller.ProgressForm.Close();
            // Closing the form is expected to drop finished uploads.
            Assert.Empty(controller.UploadItems);
            Assert.False(controller.ProgressForm.Visible);
            controller.Dispose();
        }
    }

    /// <summary>
    /// A plug-in of the tests, loaded by the loader from a copy of this assembly.
    /// </summary>
    [Plugin("TestPlugin", "TestPlugin", "A plug-in of the tests")]
    public class TestPlugin : BaseDataSourcePlugin
    {
        /// <summary>
        /// Set only at the end of Init, after base.Init returns. Configured therefore tells whether
        /// the loader initialized this plug-in.
        /// </summary>
        private bool initialized;

        public override bool Configured
        {
            get { return initialized; }
        }

        public override string PageKey
        {
            get { return "TestPlugin"; }
        }

        public override void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(pluginLoader, dataStoreManager, model, view, controllers);
            initialized = true;
        }
    }

    /// <summary>
    /// Every step reports success, so install and uninstall outcomes in these tests come only from
    /// the install utility's own checks.
    /// </summary>
    public class TestPluginInstaller : IPluginInstaller
    {
        public ExecutionResult Install(string pluginFolder)
        {
            return new ExecutionResult(true);
        }

        public ExecutionResult CleanDatabase(bool removeData, DataStoreManager dataStoreManager)
        {
            return new ExecutionResult(true);
        }

        public ExecutionResult CleanSystem(string pluginFolder)
        {
            return new ExecutionResult(true);
        }
    }

    /// <summary>
    /// The smallest upload-choice dialog a plug-in makes: one check box and name per row.
    /// </summary>
    public class TestWorkFlowDialogController : BaseWorkFlowDialogController
    {
        public TestWorkFlowDialogController()
            : base(null, Rectangle.Empty)
        {
        }

        private class HeaderRow : BaseWorkFlowDialogHeaderRow
        {
        }

        private class CommonRow : BaseWorkFlowDialogCommonRow
        {
            public CommonRow(IList<BaseWorkFlowDialogItemRow> rows)
                : base(rows)
            {
            }
        }

        /// <summary>
        /// Shows a name and keeps the path to upload. The path never appears on screen.
        /// </summary>
        private class ItemRow : BaseWorkFlowDialogItemRow
        {
            private readonly string path;

            public ItemRow(string name, string path)
            {
                this.path = path;
                Name.Text = name;
            }

            /// <summary>
            /// Builds the upload item from the row's shown name and stored path. The mail test
            /// reads that path back.
            /// </summary>
            protected override BaseUploadItem GetUploadItem()
            {
                return new BaseUploadItem { Name = Name.Text, Destination = "Documents", Path = path };
            }
        }

        protected override void InitializeTable(TableLayoutPanel table)
        {
            table.ColumnCount = 2;
        }

        protected override BaseWorkFlowDialogHeaderRow CreateHeaderRow()
        {
            return new HeaderRow();
        }

        protected override BaseWorkFlowDialogCommonRow CreateCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows)
        {
            return new CommonRow(itemRows);
        }

        protected override BaseWorkFlowDialogItemRow CreateItemRowForFile(string filename)
        {
            // A file row shows only the file name but uploads the full path.
            return Init(new ItemRow(Path.GetFileName(filename), filename));
        }

        protected override BaseWorkFlowDialogItemRow CreateItemRowForEmail(MailItemInfo mailItem)
        {
            // A mail row shows the subject and uploads the mail's own file.
            return Init(new ItemRow(mailItem.Subject, mailItem.Filename));
        }

        protected override BaseWorkFlowDialogItemRow CreateItemRowForAttachment(MailAttachment attachment)
        {
            // An attachment row shows the original name and uploads the file stored under the
            // actual name.
            return Init(new ItemRow(attachment.OriginalName, attachment.ActualFilename));
        }

        /// <summary>
        /// InitItemRow runs before the row is returned, so each Create method hands the base class
        /// a row it has already set up.
        /// </summary>
        private BaseWorkFlowDialogItemRow Init(BaseWorkFlowDialogItemRow row)
        {
            InitItemRow(row);
            return row;
        }
    }
}
