/*
 * Holds one plugin dependency as two strings, Type and Assembly, which XmlSerializer maps to XML
 * attributes of those names; both start as null.
 */
namespace Teldera.PluginInstallUtility {
    public class Dependency {
        private string assembly;
        private string type;

        public Dependency() { }

        [System.Xml.Serialization.XmlAttribute("Type")]
        public string Type {
            get { return this.type; }
            set { this.type = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Assembly")]
        public string Assembly {
            get { return this.assembly; }
            set { this.assembly = value; }
        }
    }
}
