namespace Teldera.Utility {
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    ///     File and folder helpers.
    /// </summary>
    public static class FileUtility {

        /// <summary>
        ///     The extension with its dot (".txt"), or an empty string.
        /// </summary>
        public static string GetExtension(string path) {
            return Path.GetExtension(path ?? string.Empty);
        }

        public static string RemoveFileExtension(string fileName) {
            ArgumentValidator.ValidateNotNull(fileName, "fileName");
            string extension = Path.GetExtension(fileName);
            return fileName.Substring(0, fileName.Length - extension.Length);
        }

        public static bool IsFolder(string path) {
            return Directory.Exists(path);
        }

        /// <summary>
        ///     The folder <paramref name="name"/> under <paramref name="parent"/>, created if missing.
        /// </summary>
        public static string GetFolder(string parent, string name) {
            return Directory.CreateDirectory(Path.Combine(parent, name)).FullName;
        }

        /// <summary>
        ///     The folder <paramref name="name"/> under the user's temporary folder, created if missing.
        /// </summary>
        public static string GetTempFolder(string name) {
            return GetFolder(Path.GetTempPath(), name);
        }

        /// <summary>
        ///     A path in a new temporary folder that ends with the given file name.
        /// </summary>
        public static string GetTempFileName(string fileName) {
            return Path.Combine(GetTempFolder(Path.GetRandomFileName()), Path.GetFileName(fileName));
        }

        public static void SaveToFile(string path, byte[] content) {
            File.WriteAllBytes(path, content ?? new byte[0]);
        }

        /// <summary>
        ///     Opens the file with the program the system associates with it.
        /// </summary>
        public static void Open(string path) {
            try {
                Process.Start(path);
            } catch (System.ComponentModel.Win32Exception) {
                // No shell to open documents with (Mono): the desktop's opener opens it.
                Process.Start("xdg-open", "\"" + path + "\"");
            }
        }

        /// <summary>
        ///     Shows the file, selected, in the file manager.
        /// </summary>
        public static void ShowInExplorer(string path) {
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }
    }
}
