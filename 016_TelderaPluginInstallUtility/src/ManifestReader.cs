/*
 * Reads a plugin manifest XML file into a PluginInfo and checks it with PluginInfoValidator. It
 * returns null instead of throwing when reading, parsing or validation fails, and logs why.
 */
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace Teldera.PluginInstallUtility {
    public class ManifestReader {
        private readonly ILog log = LogManager.GetLogger(typeof(ManifestReader));

        private readonly XmlSerializer serializer = new XmlSerializer(typeof(PluginInfo));

        public PluginInfo DeserializeManifest(string path) {
            try {
                using (StreamReader sr = new StreamReader(path)) {
                    // The as cast yields null for any other result type, and Validate then rejects
                    // it with the reason "info is null".
                    PluginInfo info = serializer.Deserialize(sr) as PluginInfo;
                    string reason;
                    if (!PluginInfoValidator.Validate(info, out reason)) {
                        log.Error("Failed to read plugin info from manifest file: " + reason);
                        return null;
                    }
                    return info;
                }
            } catch (System.Exception e) {
                // Missing files and malformed XML end up here, and the caller receives the same
                // null as for a validation failure.
                log.Error("Failed to read plugin info from manifest file.", e);
                return null;
            }
        }

    }
}
