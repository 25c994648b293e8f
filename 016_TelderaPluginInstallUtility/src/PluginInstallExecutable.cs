/*
 * Runs as a console entry point that picks one operation from the first command-line argument and
 * hands the work to PluginInstallUtility, InstallerUtility and ApplicationPaths. Only the settings
 * and silent-install modes read the later arguments, as options. Both install-all modes then
 * record the data folders and grant Everyone write access to the data folder index file. Main
 * returns 0 for success and 1 for errors, and any exception thrown during dispatch is printed to
 * standard error and becomes 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.PluginInstallUtility {
    public class PluginInstallExecutable {
        public const string SETTINGS_SWITCH = "/settings";

        public const string NO_AUTO_START_SWITCH = "/nas";
        public const string NO_AUTO_UPDATE_SWITCH = "/nau";
        public const string DISABLE_AUTO_UPDATE_SWITCH = "/disable_au";

        public const string EXECUTABLE_NAME = "Teldera.PluginInstallUtility.exe";

        public const string INSTALL_ALL_PLUGINS_WITH_GUI_SWITCH = "/ia-gui";
        public const string INSTALL_ALL_PLUGINS_SILENTLY_SWITCH = "/ia-silent";
        public const string INSTALL_PLUGIN_SWITCH = "/i";
        public const string INSTALL_PLUGIN_FROM_SOURCE_FOLDER_SWITCH = "/ifsf"; 
        public const string UNINSTALL_PLUGIN_SWITCH = "/u";
        public const string UNINSTALL_ALL_PLUGINS_SWITCH = "/ua";

        public const string LAUNCH_TELDERA_SWITCH = "/LaunchTeldera";

        /// <summary>
        /// Silent-install option of the form /p:name. The text after the prefix is trimmed and
        /// lowercased, and the value all selects every plugin.
        /// </summary>
        private const string PLUGIN_FILTER_PREFIX = "/p:";
        private const string ALL_PLUGINS_FILTER = "all";

        private const string TELDERA_EXECUTABLE_NAME = "Teldera.Application.exe";

        private const int ERROR = 1;
        private const int SUCCESS = 0;

        private const string NO_CMD_ARGUMENT = "no command line argument is provided";
        private const string INVALID_CMD_ARGUMENTS = "command line argument is invalid: {0}";
        private const string ARGUMENT_SEPARATOR = " ";

        static int Main(string[] args) {
            // This must run before any Windows Forms window is created, and later calls ask for
            // message boxes.
            Application.EnableVisualStyles();


            int exitCode = SUCCESS;

            if (args.Length == 0) {
                Console.Error.WriteLine(NO_CMD_ARGUMENT);
                return ERROR;
            }

            try {
                // Only args[0] chooses the mode. The string switch compares ordinally and
                // case-sensitively, so /I does not match /i and goes to the default branch.
                switch (args[0]) {
                    // Settings
                    case PluginInstallExecutable.SETTINGS_SWITCH: {
                        // Each remaining argument is checked on its own. Unknown ones are skipped,
                        // and /nas and /nau may both appear.
                        int i = 1;
                        while (i < args.Length) {
                            if (args[i] == NO_AUTO_START_SWITCH) {
                                if (File.Exists(ApplicationPaths.SHORT_CUT_PATH)) {
                                    File.Delete(ApplicationPaths.SHORT_CUT_PATH);
                                }
                            } else if (args[i] == NO_AUTO_UPDATE_SWITCH) {
                                // Starts Teldera.Application.exe with /disable_au and does not
                                // wait for it to exit.
                                System.Diagnostics.Process.Start(TELDERA_EXECUTABLE_NAME, DISABLE_AUTO_UPDATE_SWITCH);
                            }
                            ++i;
                        }
                        break;
                    }
                    case INSTALL_ALL_PLUGINS_WITH_GUI_SWITCH: {
                        PluginInstallUtility.InstallOrUpdateAllPlugins();
                        RecordDataFolderPaths();
                        break;
                    }
                    // silently install all plugins
                    case INSTALL_ALL_PLUGINS_SILENTLY_SWITCH: {
                        // if true, launch Teldera after finishing the installation
                        bool launchTelderaAfterInstall = false;
                        // filter is only for install operation
                        IList<string> pluginFilter = new List<string>();
                        // if this value is true, no matter what ever that follows pluginFilter,
                        // ignore the pluginFilter and install everything
                        bool includeAllPlugins = false;

                        // Option order does not matter. Repeated /p: values accumulate, so /p:Foo
                        // /p:Bar gives foo and bar, and a bare /p: is dropped by the length check.
                        int i = 1;
                        // Parse command line options, and store them to different variables
                        while (i < args.Length) {
                            if (args[i].StartsWith(PLUGIN_FILTER_PREFIX)) {
                                if (args[i].Length > PLUGIN_FILTER_PREFIX.Length) {
                                    string filter = args[i].Substring(PLUGIN_FILTER_PREFIX.Length).Trim().ToLower();
                                    if (filter.ToLower() == ALL_PLUGINS_FILTER) {
                                        // Once all is seen the flag stays true, so /p:all anywhere
                                        // sets it even though other filters are still collected.
                                        includeAllPlugins = true;
                                    } else {
                                        pluginFilter.Add(filter);
                                    }
                                }
                            } else if (args[i] == LAUNCH_TELDERA_SWITCH) {
                                launchTelderaAfterInstall = true;
                            }
                            ++i;
                        }

                        PluginInstallUtility.InstallOrUpdateAllPlugins(true, launchTelderaAfterInstall, pluginFilter, includeAllPlugins);
                        RecordDataFolderPaths();
                        break;
                    }
                    case INSTALL_PLUGIN_SWITCH: {
                        // args[1] is read without a length check. If it is missing, the resulting
                        // IndexOutOfRangeException is caught below and the exit code is 1. The
                        // same holds for the other single-target switches.
                        exitCode = PluginInstallUtility.InstallPlugin(args[1], allowOverwrite: false, allowUpgrade: true, showMessageBox: true)
                            .Succeeded ? SUCCESS : ERROR;
                        break;
                    }
                    case INSTALL_PLUGIN_FROM_SOURCE_FOLDER_SWITCH: {
                        exitCode = PluginInstallUtility.InstallPluginFromSourceFolder(args[1])
                            .Succeeded ? SUCCESS : ERROR;
                        break;
                    }
                    case UNINSTALL_ALL_PLUGINS_SWITCH: {
                        PluginInstallUtility.UninstallAllPlugins();
                        InstallerUtility.RemoveDataFolders();
                        break;
                    }
                    case UNINSTALL_PLUGIN_SWITCH: {
                        exitCode = PluginInstallUtility.UninstallPlugin(args[1], true).Succeeded ? SUCCESS : ERROR;
                        break;
                    }
                    default: {
                        // ToLower makes the extension test case-insensitive, so Plugin.TGLP
                        // matches. This branch returns directly instead of going through exitCode.
                        if (args[0].ToLower().EndsWith(".tglp")) {
                            // This line will be executed when the user double-clicks on the .tglp file.
                            return PluginInstallUtility.InstallPluginFromDoubleClick(args[0], false, false, true)
                                ? SUCCESS : ERROR;
                        } else {
                            Console.Error.WriteLine(string.Format(INVALID_CMD_ARGUMENTS,
                                string.Join(ARGUMENT_SEPARATOR, args)));
                        }
                        break;
                    }
                }
            } catch (Exception e) {
                // Exceptions from every mode end here and are printed with their stack trace.
                Console.Error.WriteLine(e.ToString());
                return ERROR;
            }

            return exitCode;
        }
        /// <summary>
        /// Registers the main and update data folders, then adds a write permission for Everyone on
        /// the data folder index file. Exceptions other than PlatformNotSupportedException
        /// propagate to Main's catch and give exit code 1.
        /// </summary>
        static void RecordDataFolderPaths() {
            InstallerUtility.RecordDataFolder(ApplicationPaths.DataFolder);
            InstallerUtility.RecordDataFolder(ApplicationPaths.UpdateDataFolder);

            FileInfo file = new FileInfo(ApplicationPaths.DataFolderIndexFile);
            FileSecurity f;
            try {
                f = file.GetAccessControl();
            } catch (PlatformNotSupportedException) {
                return; // no Windows ACLs (Mono)
            }
            // Everyone is looked up by its well-known SID and translated to an account name, so
            // the name follows the system language instead of being written as a fixed string.
            var s = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var ass = s.Translate(typeof(NTAccount)) as NTAccount;
            string everyone = ass.ToString();
            // AddAccessRule adds an allow-Write entry to the ACL read above. Nothing changes on
            // disk until SetAccessControl writes it back.
            f.AddAccessRule(new FileSystemAccessRule(everyone,
                FileSystemRights.Write, AccessControlType.Allow));
            file.SetAccessControl(f);
        }
    }
}
