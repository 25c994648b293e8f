using System.IO;

namespace Teldera.PluginInstallUtility {
    /// <summary>
    /// Names shared by the plug-in loader and the install utility.
    /// </summary>
    public static class Constants {
        public static class DataStore {
            /// <summary>
            /// User data key under which the loader keeps its PluginLoadConfiguration.
            /// </summary>
            public const string PluginConfig = "PluginLoadConfiguration";
        }

        public static class Manifest {
            /// <summary>
            /// Manifest file in each plug-in folder; callers append it to the folder path, so it
            /// starts with the directory separator.
            /// </summary>
            public static readonly string ManifestFileName = Path.DirectorySeparatorChar + "Manifest.xml";

            /// <summary>
            /// Extension of a plug-in package (a zip holding the plug-in folder's files).
            /// </summary>
            public const string PackageExtension = ".tglp";
        }
    }
}
