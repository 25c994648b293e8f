/*
 * Adds four Boxnet entries to the sidebar's context menu and decides which of them to show each
 * time that menu pops up. The constructor builds the items, appends them to the sidebar's shared
 * context menu and subscribes to its Popup event. Dispose reverses both steps and disposes the
 * items. The items act only through the authentication controller's AuthToken and the page
 * controller's ActivePageKey, so login state is read from the token on every popup rather than
 * cached here.
 */
using System;
using System.Windows.Forms;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Boxnet {
    public class BoxnetHomePageContextMenuController {
        private readonly MenuItem _loginMenuItem;
        private readonly MenuItem _refreshMenuItem;
        private readonly MenuItem _editDetailsMenuItem;
        private readonly MenuItem _logoutMenuItem;
        private readonly MenuItem[] _contextMenuItems;
        private readonly View _view;
        private readonly Model _model;
        private readonly AuthenticationController _authenticationController;
        private readonly PageController _pageController;
        private readonly LicensingController _licensingController;

        public BoxnetHomePageContextMenuController(
            View view,
            Model model,
            AuthenticationController authenticationController,
            PageController pageController,
            LicensingController licensingController) {
            _view = view;
            _model = model;
            _authenticationController = authenticationController;
            _pageController = pageController;
            _licensingController = licensingController;

            // The login dialog opens only while no token exists. The active page moves to the
            // Boxnet root folder only if a token is present after the dialog returns, so
            // cancelling the dialog leaves the page unchanged.
            _loginMenuItem = new MenuItem("Login", delegate {
                if (_authenticationController.AuthToken == null) {
                    _authenticationController.ShowAuthenticationDialog(_view.Sidebar);
                    if (_authenticationController.AuthToken != null) {
                        _pageController.ActivePageKey = BoxnetHomePage.RootFolderKey;
                    }
                }
            });
            _refreshMenuItem = new MenuItem("And Refresh", OnRefreshHomePage);
            _editDetailsMenuItem = new MenuItem("Edit Your Boxnet Details", delegate {
                _authenticationController.ShowAuthenticationDialog(_view.Sidebar);
            });
            _logoutMenuItem = new MenuItem("Logout from Boxnet", delegate {
                // Logging out only clears the token. The next popup shows Login again because
                // visibility is recomputed from AuthToken.
                _authenticationController.AuthToken = null;
                MessageBox.Show(_view.Sidebar, "You have been logged out from Boxnet.", "Logout from Boxnet");
            });
            _contextMenuItems = new[] { _loginMenuItem, _refreshMenuItem, _editDetailsMenuItem, _logoutMenuItem };
            // The items join a menu that may hold other entries, so Dispose removes exactly these
            // four instead of clearing the menu.
            view.Sidebar.ContextMenu.MenuItems.AddRange(_contextMenuItems);
            view.Sidebar.ContextMenu.Popup += OnContextMenuPopup;
        }

        public void Dispose() {
            // detach event handlers
            _view.Sidebar.ContextMenu.Popup -= OnContextMenuPopup;

            foreach (var menuItem in _contextMenuItems) {
                _view.Sidebar.ContextMenu.MenuItems.Remove(menuItem);
                menuItem.Dispose();
            }
        }

        private void OnContextMenuPopup(object sender, EventArgs e) {
            // Every popup starts from all four items hidden, so visibility left over from the
            // previous popup cannot carry through.
            foreach (var menuItem in _contextMenuItems) {
                // hide all context menu items
                menuItem.Visible = false;
            }

            // All five conditions must hold, checked left to right with short-circuiting. The
            // Count check guards the [0] index when nothing is selected in the home page list.
            if (_licensingController.IsModuleLicenseValid(BoxnetPlugin.ModuleCode) &&
                SidebarForm.ContainsMousePosition(_view.Sidebar.PagePanel) &&
                _pageController.ActivePageKey == _pageController.HomePage.Key &&
                _pageController.HomePage.ContentListView.SelectedItems.Count > 0 &&
                _pageController.HomePage.ContentListView.SelectedItems[0].Name == BoxnetHomePage.RootFolderKey) {
                // With no token, only Login shows, as the default item. With a token, Refresh (the
                // default), Edit and Logout show.
                if (_authenticationController.AuthToken == null) {
                    _loginMenuItem.Visible = true;
                    _loginMenuItem.DefaultItem = true;
                }
                else {
                    _refreshMenuItem.Visible = true;
                    _refreshMenuItem.DefaultItem = true;
                    _editDetailsMenuItem.Visible = true;
                    _logoutMenuItem.Visible = true;
                }
            }
        }

        /// <summary>
        /// Navigates to the Boxnet root folder, the same target Login uses after it succeeds.
        /// </summary>
        private void OnRefreshHomePage(object sender, EventArgs e) {
            _pageController.ActivePageKey = BoxnetHomePage.RootFolderKey;
        }
    }
}
