namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Names of the application's user interface: the name the file synchronisation controller is
    /// registered under (the name its users look it up by), and the tray icon's title.
    /// </summary>
    public static class ApplicationUiController
    {
        /// <summary>
        /// The name the <see cref="SyncFileController"/> is registered under.
        /// </summary>
        public const string NAME = SyncFileController.NAME;

        /// <summary>
        /// The tray icon's text when no upload is running.
        /// </summary>
        public const string TOOLTIP_TITLE = "Teldera";
    }
}
