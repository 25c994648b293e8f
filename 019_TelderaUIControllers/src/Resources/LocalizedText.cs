namespace Teldera.UI.Resources
{
    /// <summary>
    /// Texts of the modules page.
    /// </summary>
    public static class LocalizedText
    {
        public const string MODULES_PAGE_CAPTION = "Modules";
        public const string MODULES_PAGE_TOOLTIP = "Install and uninstall modules";
        public const string LIST_ALL_ITEMS_CAPTION = "All items";
        public const string MODULE_INSTALL_BUTTON_TEXT = "Install";
        public const string MODULE_UNINSTALL_BUTTON_TEXT = "Uninstall";
        public const string MODULE_INSTALLING_BUTTON_TEXT = "Installing...";
        public const string MODULE_UNINSTALLING_BUTTON_TEXT = "Uninstalling...";
        public const string UNINSTALL_MODULE_CONFIRM_MESSAGE = "The module and its data will be removed. Do you want to continue?";
        public const string UNINSTALL_MODULE_CONFIRM_CAPTION = "Uninstall {0}";
    }
}
