using System.Drawing;

namespace Teldera.PluginInstallUtility {
    /// <summary>
    /// Describes one plugin package and its installation state. Info holds the parsed manifest and
    /// PluginIcon its image.
    /// </summary>
    public class PluginInstallMetadata {
        public bool IsPluginInstalled { get; set; }

        /// <summary>
        /// file path to .tglp file
        /// </summary>
        public string InstallationSource { get; set; }

        /// <summary>
        /// installation location
        /// </summary>
        public string InstallationDestination { get; set; }

        public PluginInfo Info { get; set; }

        public Image PluginIcon { get; set; }
    }
}
