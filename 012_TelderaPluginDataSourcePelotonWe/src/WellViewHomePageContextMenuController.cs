/*
 * Puts WellView data-source entries into the sidebar's context menu. They are shown only when the
 * plugin's license module is valid, the mouse is over the page panel, the home page is active and
 * its first selected item is the data source page. The items act through the configuration and
 * page controllers: they open the configuration dialog, switch the active page, or clear the
 * stored configuration.
 */
using System;
using System.Windows.Forms;
using Teldera.UI.Framework;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controllers.Licensing;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.PelotonWellView {
    /// <summary>
    /// Adds four items to the sidebar's shared context menu and decides on each popup which ones
    /// to show. Dispose must be called to take them back out.
    /// </summary>
    public class WellViewHomePageContextMenuController {

        private readonly MenuItem menuItemBeginConfiguration;
        private readonly MenuItem menuItemProcessAttachments;
        private readonly MenuItem menuItemOpenConfiguration;
        private readonly MenuItem menuItemForgetConfiguration;
        /// <summary>
        /// Holds the four items in a fixed order so the popup handler and Dispose can handle them
        /// together.
        /// </summary>
        private readonly MenuItem[] menuItems;

        private readonly View view;
        private readonly Model model;
        private readonly ConfigurationController configurationController;
        private readonly PageController pageController;
        private readonly LicensingController licensingController;

        public WellViewHomePageContextMenuController(View view, Model model, ConfigurationController configurationController, PageController pageController, LicensingController licensingController) {
            this.view = view;
            this.model = model;
            this.configurationController = configurationController;
            this.pageController = pageController;
            this.licensingController = licensingController;

            // Acts only when no valid configuration exists. It first returns to the home page,
            // then shows the configuration dialog. If a valid configuration exists afterwards, it
            // switches to the data source page.
            this.menuItemBeginConfiguration = new MenuItem("Begin Configuration", delegate(Object s, EventArgs ea) {
                ConfigurationProperties cfg = this.configurationController.ConfigurationProperties;
                if (cfg == null || !cfg.IsValid()) {
                    this.pageController.ActivePageKey = this.pageController.HomePage.Key;
                    this.configurationController.Show(this.view.Sidebar);
                    if (this.configurationController.ConfigurationProperties != null && this.configurationController.ConfigurationProperties.IsValid()) {
                        this.pageController.ActivePageKey = DataSourceController.PageKey;
                    }
                }
            } );
            this.menuItemProcessAttachments = new MenuItem("Process Attachments", mOpenDataSourcePage);
            // Has the same caption as the first item but opens the dialog unconditionally and
            // never changes pages.
            this.menuItemOpenConfiguration = new MenuItem("Begin Configuration", delegate(Object s, EventArgs ea) {
                this.configurationController.Show(this.view.Sidebar);
            }); 
            this.menuItemForgetConfiguration = new MenuItem("Forget Configuration", mForgetConfigurationClick);
            this.menuItems = new MenuItem[] { menuItemBeginConfiguration, menuItemProcessAttachments, menuItemOpenConfiguration, menuItemForgetConfiguration };
            this.view.Sidebar.ContextMenu.MenuItems.AddRange(this.menuItems);
            // Dispose unsubscribes with a new delegate for the same method; .NET matches delegates
            // by target and method, so this subscription is the one removed.
            this.view.Sidebar.ContextMenu.Popup += new EventHandler(mo_ContextMenu_Popup);
        }

        public void Dispose() {
            this.view.Sidebar.ContextMenu.Popup -= new EventHandler(mo_ContextMenu_Popup);
            foreach (MenuItem mi in this.menuItems) {
                this.view.Sidebar.ContextMenu.MenuItems.Remove(mi);
                // Each item is removed from the shared menu before it is disposed, so the menu
                // keeps no disposed items.
                mi.Dispose();
            }
        }

        /// <summary>
        /// Hides all four items first, so none of them shows unless every condition below holds.
        /// </summary>
        private void mo_ContextMenu_Popup(Object sender, EventArgs ea) {
            foreach (MenuItem mi in this.menuItems) {
                mi.Visible = false;
            }

            if (this.licensingController.IsModuleLicenseValid(DataSourceController.PluginLicensingModuleName) && SidebarForm.ContainsMousePosition(this.view.Sidebar.PagePanel)
                && this.pageController.ActivePageKey == this.pageController.HomePage.Key && this.pageController.HomePage.ContentListView.SelectedItems.Count > 0
                && this.pageController.HomePage.ContentListView.SelectedItems[0].Name == DataSourceController.PageKey) {

                // Unconfigured shows only Begin Configuration. Configured shows Process
                // Attachments as the default item plus the configuration items.
                if (this.configurationController.ConfigurationProperties == null || !this.configurationController.ConfigurationProperties.IsValid()) {
                    this.menuItemBeginConfiguration.Visible = true;
                    this.menuItemBeginConfiguration.DefaultItem = true;
                } else {
                    this.menuItemProcessAttachments.Visible = true;
                    this.menuItemProcessAttachments.DefaultItem = true;

                    this.menuItemOpenConfiguration.Visible = true;
                    this.menuItemForgetConfiguration.Visible = true;
                }
            } 
        }

        private void mOpenDataSourcePage(Object sender, EventArgs ea) {
            this.pageController.ActivePageKey = DataSourceController.PageKey;
        }

        /// <summary>
        /// Clears the stored configuration, then confirms with a message box owned by the sidebar.
        /// </summary>
        private void mForgetConfigurationClick(Object sender, EventArgs ea) {
            this.configurationController.ClearConfigurationProperties();
            MessageBox.Show(this.view.Sidebar, "All configuration settings have been cleared.", "Data Source Configuration");
        }
    }
}
