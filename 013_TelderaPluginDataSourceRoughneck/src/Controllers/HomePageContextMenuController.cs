/*
 * Adds account actions to the sidebar's shared context menu for this plugin's entry on the home
 * page: add an account, open the items page, manage accounts and show the service address. On each
 * popup every item is hidden. Items are shown again only when the module licence is valid, the
 * mouse is over the page panel, the home page is active and its first selected entry is the items
 * page. Which items appear depends on whether the configuration controller holds an authentication
 * token. Dispose unhooks Popup and removes the items.
 */
using System;
using System.Windows.Forms;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Framework;

using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Roughneck.Controllers
{
   /// <summary>
   /// Fully wired in its constructor, with no separate Init; the caller must call Dispose to detach
   /// it from the shared menu.
   /// </summary>
   public class HomePageContextMenuController
   {
      // Private Data
      private readonly MenuItem _accountAdd;
      private readonly MenuItem _accountOpen;
      private readonly MenuItem _accountManage;
      private readonly MenuItem _accountServiceAddress;
      /// <summary>
      /// All four items, so they can be hidden together on each popup and removed together in
      /// Dispose.
      /// </summary>
      private readonly MenuItem[] _items;

      private readonly View view;
      private readonly ConfigurationController configurationController;
      private readonly PageController pageController;
      private readonly LicensingController licensingController;

      public HomePageContextMenuController(View view, Model model, ConfigurationController configurationController,
                                           PageController pageController, LicensingController licensingController)
      {
         this.view = view;
         this.configurationController = configurationController;
         this.pageController = pageController;
         this.licensingController = licensingController;

         this._accountAdd = new MenuItem(Resources.Menu_Home_AccountAdd, Login);

         this._accountOpen = new MenuItem(Resources.Menu_Home_AccountOpen, delegate(object e, EventArgs t)
         {
            this.pageController.ActivePageKey = ItemsTabController.PAGE_KEY;
         });

         this._accountManage = new MenuItem(Resources.Menu_Home_AccountManage, delegate(object e, EventArgs t)
         {
            // Managing accounts does nothing unless a token already exists.
            if (this.configurationController.AuthenticationToken != null)
            {
               this.configurationController.ShowAccountManagementForm(this.view.Sidebar);

               // If a token is still present after the form closes, the items page is made active.
               if (this.configurationController.AuthenticationToken != null)
               { 
                  // reset the view
                  this.pageController.ActivePageKey = ItemsTabController.PAGE_KEY;
               }
            }
         });

         this._accountServiceAddress = new MenuItem(Resources.Menu_Home_AccountServiceAddress,
                                        delegate(object e, EventArgs t)
         {
            // The displayed address comes from Helper.GetBaseServiceUri.
            string baseUri = "The Service Address is:\n" + Helper.GetBaseServiceUri();
            string title = "Service Address";

            MessageBox.Show(this.view.Sidebar, baseUri, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
         });

         this._items = new[] {this._accountAdd, this._accountOpen, this._accountManage, this._accountServiceAddress };

         // Because the menu is shared with other controllers, the Popup handler controls only
         // these four items.
         view.Sidebar.ContextMenu.MenuItems.AddRange(_items);
         view.Sidebar.ContextMenu.Popup += Popup;
      }

      public void Dispose()
      {
         view.Sidebar.ContextMenu.Popup -= Popup;

         foreach (MenuItem menuItem in _items)
         { 
            view.Sidebar.ContextMenu.MenuItems.Remove(menuItem);
            menuItem.Dispose();
         }
      }

      private void Popup(object e, EventArgs t)
      {
         foreach (MenuItem menuItem in _items)
            menuItem.Visible = false;

         // If we are over the page panel then show the account menu items
         if (this.licensingController.IsModuleLicenseValid(Helper.PLUGIN_NAME) &&  
             SidebarForm.ContainsMousePosition(this.view.Sidebar.PagePanel) &&
            this.pageController.ActivePageKey == this.pageController.HomePage.Key &&
            this.pageController.HomePage.ContentListView.SelectedItems.Count > 0 &&
            this.pageController.HomePage.ContentListView.SelectedItems[0].Name == ItemsTabController.PAGE_KEY)
         {
            // Without a token the user can add an account or see the service address. With a token
            // the user can open, manage or see the address, and open becomes the default item.
            if (this.configurationController.AuthenticationToken == null)
            {
               this._accountAdd.Visible = true;
               this._accountAdd.DefaultItem = true;

               this._accountServiceAddress.Visible = true;
               return;
            }
            else
            {
               this._accountOpen.Visible = true;
               this._accountOpen.DefaultItem = true;

               this._accountManage.Visible = true;

               this._accountServiceAddress.Visible = true;
               return;
            }
         }
      }

      /// <summary>
      /// Shows the configuration form only when no token exists. If a token exists after the form
      /// closes, the items page is made active.
      /// </summary>
      private void Login(object e, EventArgs t)
      {
         if (configurationController.AuthenticationToken == null)
         {
            configurationController.ShowConfigurationForm(view.Sidebar, null);
            if (this.configurationController.AuthenticationToken != null)
            {
               // Get our page to redraw in case an account was deleted
               pageController.ActivePageKey = ItemsTabController.PAGE_KEY;
            }
         }
      }
   }
}
