namespace Teldera.Utility {
    using System;
    using System.IO;

    /// <summary>
    ///     The folders and files of the program: the binaries beside the running program, the user's
    ///     data under the local application data folder.
    /// </summary>
    public static class ApplicationPaths {

        private static readonly string UserFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AssemblyInfoConsts.PRODUCT);

        /// <summary>
        ///     The folder of the program's binaries, without a trailing separator.
        /// </summary>
        public static readonly string BaseFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        public static readonly string BinFolder = BaseFolder;

        public static readonly string PluginsFolder = Path.Combine(BaseFolder, "Plugins");

        /// <summary>
        ///     The data files a new data folder is seeded with.
        /// </summary>
        public static readonly string InitialDataFolder = Path.Combine(BaseFolder, "InitialData");

        /// <summary>
        ///     The list of the data folders the program has made, one a line, for an uninstall to remove.
        /// </summary>
        public static readonly string DataFolderIndexFile = Path.Combine(BaseFolder, "DataFolders.txt");

        public static readonly string DataFolder = Path.Combine(UserFolder, "Data");

        public static readonly string UpdateDataFolder = Path.Combine(UserFolder, "Update");

        /// <summary>
        ///     The folder of the user's log4net configuration, with a trailing separator.
        /// </summary>
        public static readonly string Log4NetConfigFileFolder = Path.Combine(DataFolder, "Config") + Path.DirectorySeparatorChar;

        public static readonly string UserLogsFolder = Path.Combine(DataFolder, "Log");

        /// <summary>
        ///     The shortcut that starts the program when the user logs on.
        /// </summary>
        public static readonly string SHORT_CUT_PATH = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Startup).Length > 0
                ? Environment.GetFolderPath(Environment.SpecialFolder.Startup)
                // No Windows start-up folder (Mono): the user's autostart folder.
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart"),
            "Teldera.lnk");
    }
}
