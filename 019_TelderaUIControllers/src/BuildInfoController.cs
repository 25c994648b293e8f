namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Build information shipped beside the program: an ini file whose [Version] section may name
    /// the build's branch (Branch=...). The file is optional.
    /// </summary>
    public static class BuildInfoController
    {
        /// <summary>
        /// The build information file in the program folder.
        /// </summary>
        public const string RES_BUILD_CONFIG_FILE = "BuildInfo.ini";
    }
}
