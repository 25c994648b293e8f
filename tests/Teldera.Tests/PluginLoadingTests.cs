namespace Teldera.Tests
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using Teldera.PluginInstallUtility;
    using Xunit;
    using InstallUtility = Teldera.PluginInstallUtility.PluginInstallUtility;

    /// <summary>
    /// The plug-in install utility and the loader, on the plug-ins folder beside the test assembly.
    /// </summary>
    public class PluginLoadingTests : IDisposable
    {
        private const string MANIFEST =
            "<PluginInfo Version=\"{0}\" Assembly=\"Teldera.Tests.dll\" Type=\"DataSource\" Plugin=\"Teldera.Tests.TestPlugin\"" +
            " Installer=\"{1}\" Name=\"TestPlugin\" Description=\"A plug-in of the tests\" Icon=\"TestPlugin.ico\" />";

        private readonly string work = Path.Combine(Path.GetTempPath(), "TelderaPluginTests_" + Guid.NewGuid().ToString("N"));

        public PluginLoadingTests()
        {
            if (Directory.Exists(InstallUtility.PLUGINS_FOLDER))
            {
                Directory.Delete(InstallUtility.PLUGINS_FOLDER, true);
            }
            Directory.CreateDirectory(InstallUtility.PLUGINS_FOLDER);
        }

        public void Dispose()
        {
            if (Directory.Exists(work))
            {
                Directory.Delete(work, true);
            }
        }

        /// <summary>
        /// A plug-in source folder: the manifest and the plug-in assembly (this test assembly).
        /// </summary>
        private string MakeSource(string version = "1.0.0", string installer = "Teldera.Tests.TestPluginInstaller")
        {
            string source = Path.Combine(work, "TestPlugin");
            Directory.CreateDirectory(source);
            File.WriteAllText(source + Constants.Manifest.ManifestFileName, string.Format(MANIFEST, version, installer));
            File.Copy(typeof(PluginLoadingTests).Assembly.Location, Path.Combine(source, "Teldera.Tests.dll"), true);
            return source;
        }

        private string MakePackage(string source, string folder)
        {
            string package = Path.Combine(folder, "TestPlugin" + Constants.Manifest.PackageExtension);
            File.Delete(package);
            ZipFile.CreateFromDirectory(source, package);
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
            string package = MakePackage(MakeSource(), InstallUtility.PLUGINS_FOLDER);
            InstallUtility.UninstallAllPlugins();
            Assert.Empty(Directory.GetDirectories(InstallUtility.PLUGINS_FOLDER));
            Assert.True(File.Exists(package));
        }

        [Fact]
        public void MetadataOfAPackageTellsWhetherItsPluginIsInstalled()
        {
            string package = MakePackage(MakeSource(), InstallUtility.PLUGINS_FOLDER);
            var metadata = InstallUtility.ParseAllPluginsMetadata()["TestPlugin"];
            Assert.Equal(package, metadata.InstallationSource);
            Assert.Equal("Teldera.Tests.TestPlugin", metadata.Info.Plugin);
            Assert.False(metadata.IsPluginInstalled);

            InstallUtility.InstallPlugin(package, false, true, false);
            Assert.True(InstallUtility.ParseAllPluginsMetadata()["TestPlugin"].IsPluginInstalled);
        }
    }
}
