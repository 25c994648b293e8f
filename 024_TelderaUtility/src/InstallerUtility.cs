/*
 * Keeps a plain-text list of the data folders the program made, so an uninstall can delete them,
 * and runs regsvr32 to register or unregister COM libraries. RecordDataFolder normalizes a path
 * and appends it only when ReadDataFolders does not already list it. RemoveDataFolders deletes
 * each listed folder and then the list file.
 */
namespace Teldera.Utility {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    ///     Helpers of the installers: the data folders list and COM registration.
    /// </summary>
    public static class InstallerUtility {

        /// <summary>
        ///     Adds the folder to <see cref="ApplicationPaths.DataFolderIndexFile"/> unless it is listed.
        /// </summary>
        public static void RecordDataFolder(string folder) {
            // Normalizing first makes "C:\Data\" and "C:\Data" the same entry, so the Contains
            // check below sees the second as already listed.
            folder = NormalizePath(folder);
            if (!ReadDataFolders().Contains(folder)) {
                File.AppendAllText(ApplicationPaths.DataFolderIndexFile, folder + "\n");
            }
        }

        /// <summary>
        ///     Deletes every recorded data folder, then the list.
        /// </summary>
        public static void RemoveDataFolders() {
            foreach (string folder in ReadDataFolders()) {
                if (Directory.Exists(folder)) {
                    // The delete is recursive, and folders that are already gone are skipped, so
                    // running the removal again does not throw for them.
                    Directory.Delete(folder, true);
                }
            }
            File.Delete(ApplicationPaths.DataFolderIndexFile);
        }

        /// <summary>
        ///     The full path, without a trailing separator.
        /// </summary>
        public static string NormalizePath(string path) {
            ArgumentValidator.ValidateNotNullAndEmpty(path, "path");
            // GetFullPath resolves a relative path against the current directory.
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static void RegisterDll(string path) {
            RunRegsvr32("/s \"" + path + "\"");
        }

        public static void UnregisterDll(string path) {
            RunRegsvr32("/s /u \"" + path + "\"");
        }

        private static void RunRegsvr32(string arguments) {
            // The /s switch passed by both callers suppresses regsvr32's dialogs; WaitForExit
            // blocks the caller until registration finishes.
            using (Process process = Process.Start(new ProcessStartInfo("regsvr32.exe", arguments) { UseShellExecute = false })) {
                process.WaitForExit();
            }
        }

        private static List<string> ReadDataFolders() {
            List<string> folders = new List<string>();
            if (File.Exists(ApplicationPaths.DataFolderIndexFile)) {
                foreach (string line in File.ReadAllLines(ApplicationPaths.DataFolderIndexFile)) {
                    // Blank lines and surrounding whitespace are dropped, so a trailing newline
                    // adds no empty entry.
                    if (line.Trim().Length > 0) {
                        folders.Add(line.Trim());
                    }
                }
            }
            return folders;
        }
    }
}
