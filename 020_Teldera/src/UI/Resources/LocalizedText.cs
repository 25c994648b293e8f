namespace Teldera.UI.Resources
{
    /// <summary>Strings of the modules page.</summary>
    public static class LocalizedText
    {
        public const string LIST_ALL_ITEMS_CAPTION = "All items";
        public const string MODULES_PAGE_CAPTION = "Modules";
        public const string MODULES_PAGE_TOOLTIP = "Install and uninstall modules";
        public const string MODULE_INSTALL_BUTTON_TEXT = "Install";
        public const string MODULE_INSTALLING_BUTTON_TEXT = "Installing...";
        public const string MODULE_UNINSTALL_BUTTON_TEXT = "Uninstall";
        public const string MODULE_UNINSTALLING_BUTTON_TEXT = "Uninstalling...";
        public const string UNINSTALL_MODULE_CONFIRM_CAPTION = "Uninstall {0}";
        public const string UNINSTALL_MODULE_CONFIRM_MESSAGE = "Do you want to uninstall this module?";
    }
}
