/*
 * Describes a plugin as read from its manifest: identity and location strings, an installer and
 * icon path, a RequireInstall flag, a framework version and a list of Dependency entries.
 * XmlSerializer maps each scalar property to an attribute of the PluginInfo root element and maps
 * the list to a nested element. ManifestReader fills it, and PluginInfoValidator then requires
 * Assembly, Installer, Plugin, Type and Version. The other values may be missing.
 */
namespace Teldera.PluginInstallUtility {
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// Serialized as an element named PluginInfo whose scalar properties are attributes, which is
    /// the shape ManifestReader deserializes manifests from.
    /// </summary>
    [XmlRoot("PluginInfo")]
    public class PluginInfo {
        private string assembly;
        private List<Dependency> dependencies;
        private string icon;
        private string installer;
        private string plugin;
        private bool requireInstall;
        private string type;
        private string version;
        private string name;
        private string description;
        private string modulePage;
        private string frameworkVersion;

        /// <summary>
        /// Starts with an empty list, so a manifest without dependencies still leaves a list that
        /// Validate and ToString can iterate.
        /// </summary>
        public PluginInfo() {
            this.dependencies = new List<Dependency>();
        }

        [XmlAttribute("Version")]
        public string Version {
            get { return this.version; }
            set { this.version = value; }
        }

        /// <summary>
        /// the assembly this Plugin must be in
        /// </summary>
        [XmlAttribute("Assembly")]
        public string Assembly {
            get { return this.assembly; }
            set { this.assembly = value; }
        }

        [XmlAttribute("Type")]
        public string Type {
            get { return this.type; }
            set { this.type = value; }
        }

        [XmlAttribute("Plugin")]
        public string Plugin {
            get { return this.plugin; }
            set { this.plugin = value; }
        }

        /// <summary>
        /// the executable of the installer
        /// </summary>
        [XmlAttribute("Installer")]
        public string Installer {
            get { return this.installer; }
            set { this.installer = value; }
        }

        /// <summary>
        /// the name of the plugin
        /// </summary>
        [XmlAttribute("Name")]
        public string Name {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// a human readable description the plugin
        /// </summary>
        [XmlAttribute("Description")]
        public string Description {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// the url that points to the plugin page on the website
        /// </summary>
        [XmlAttribute("ModulePageLink")]
        public string ModulePage {
            // The XML attribute is named ModulePageLink, not ModulePage, so manifests must use
            // that spelling.
            get { return this.modulePage; }
            set { this.modulePage = value; }
        }

        /// <summary>
        /// With no XmlAttribute, this list is read as a child element named Dependencies that holds
        /// one Dependency element per entry.
        /// </summary>
        public List<Dependency> Dependencies {
            get { return this.dependencies; }
            set { this.dependencies = value; }
        }

        [XmlAttribute("Icon")]
        public string Icon {
            get { return this.icon; }
            set { this.icon = value; }
        }

        /// <summary>
        /// A missing attribute leaves false; XmlSerializer accepts true, false, 1 or 0, and any
        /// other text makes deserialization throw.
        /// </summary>
        [XmlAttribute("RequireInstall")]
        public bool RequireInstall {
            get { return this.requireInstall; }
            set { this.requireInstall = value; }
        }

        [XmlAttribute("FrameworkVersion")]
        public string FrameworkVersion {
            get { return this.frameworkVersion; }
            set { this.frameworkVersion = value; }
        }

        /// <summary>
        /// Builds one newline-terminated line per field, then one per dependency. Null strings
        /// print as empty text and the flag prints as True or False. Name, Description and
        /// ModulePage are not included.
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Version: " + this.Version + "\n");
            sb.Append("Type: " + this.Type + "\n");
            sb.Append("Assembly: " + this.Assembly + "\n");
            sb.Append("Plugin: " + this.Plugin + "\n");
            sb.Append("Installer: " + this.Installer + "\n");
            sb.Append("Icon: " + this.Icon + "\n");
            sb.Append("RequireInstall: " + this.requireInstall + "\n");
            sb.Append("FrameworkVersion: " + this.frameworkVersion + "\n");
            foreach (var dependency in this.dependencies) {
                sb.Append(string.Format("Dependency: type={0} assembly={1}\n",
                    dependency.Type, dependency.Assembly));
            }
            return sb.ToString();
        }
    }
}
