namespace Teldera.Plugin.DataSource
{
    /// <summary>
    /// Texts shown by the plugin base classes (internal, so the plugins' own Strings classes stay visible to them).
    /// </summary>
    internal static class Strings
    {
        public const string CONFIGURATION_DIALOG_NOT_SUPPORTED_MESSAGE = "This module has no settings to configure.";
        public const string CONFIGURATION_DIALOG_NOT_SUPPORTED_TITLE = "Module settings";
    }
}
