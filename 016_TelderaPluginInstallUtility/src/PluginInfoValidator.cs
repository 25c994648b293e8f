/*
 * Decides whether a deserialized PluginInfo has every required value. It checks Assembly,
 * Installer, Plugin, Type and Version in that order, then each dependency's Type and Assembly. It
 * stops at the first failure, whose message comes back through reason.
 */
namespace Teldera.PluginInstallUtility {
    public static class PluginInfoValidator {
        public static bool Validate(PluginInfo info, out string reason) {
            if (info == null) {
                reason = "info is null";
                return false;
            }

            if (!CheckString("Assembly", info.Assembly, out reason)) {
                return false;
            }
            if (!CheckString("Installer", info.Installer, out reason)) {
                return false;
            }
            if (!CheckString("Plugin", info.Plugin, out reason)) {
                return false;
            }
            if (!CheckString("Type", info.Type, out reason)) {
                return false;
            }
            if (!CheckString("Version", info.Version, out reason)) {
                return false;
            }

            foreach (var dependency in info.Dependencies) {
                if (!CheckString("dependency.Type", dependency.Type, out reason)) {
                    return false;
                }
                if (!CheckString("dependency.Assembly", dependency.Assembly, out reason)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rejects null and whitespace-only values; for example, Installer set to "  " gives
        /// "Installer is empty string". On success reason becomes "valid", because an out parameter
        /// must be assigned on every path.
        /// </summary>
        private static bool CheckString(string paramName, string paramValue, out string reason) {
            if (paramValue == null) {
                reason = paramName + " is null";
                return false;
            }
            if (paramValue.Trim().Length == 0) {
                reason = paramName + " is empty string";
                return false;
            }
            reason = "valid";
            return true;
        }

    }
}
