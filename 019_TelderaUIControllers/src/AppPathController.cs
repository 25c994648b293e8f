namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Names of the application's files in its program folder.
    /// </summary>
    public static class AppPathController
    {
        /// <summary>
        /// The program that starts the sidebar.
        /// </summary>
        public const string TELDERA_EXECUTABLE_NAME = "Teldera.Application.exe";
    }
}
