/*
 * Shows a page listing plugin modules found on disk, each with an install or uninstall button.
 * Init registers the page with the PageController, hooks page, home button and item-store events,
 * and starts a scanning thread. That thread gathers plugin metadata, builds one row per plugin
 * into _modules, and then calls UpdateUi, which moves itself onto the sidebar's UI thread before
 * it lays out the rows and wires their handlers. A button click runs the install or uninstall work
 * through each row's BackgroundThread event: uninstalling goes through the plugin loader,
 * installing launches a separate installer process. Dispose unhooks what Init hooked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Teldera.DataStore;
using Teldera.Plugin.DataSource;
using Teldera.PluginInstallUtility;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.UI.Resources;
using Teldera.Utility;
using Teldera.Utility.FrameworkEnvironment;
using log4net;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
   using PluginInstallUtility = Teldera.PluginInstallUtility.PluginInstallUtility;

   public class ModulesPageController : BaseController
   {
      /// <summary>
      /// Serves as both the controller name and the page key, so any check of ActivePageKey == NAME
      /// means this page is showing.
      /// </summary>
      public const string NAME = "ModulesPageController";

      private static readonly ILog _log = LogManager.GetLogger (typeof (ModulesPageController));
      /// <summary>
      /// Only the PageController is declared as a dependency to the base class.
      /// </summary>
      private static readonly string[] _dependencyControllers = new[] { PageController.NAME };

      /// <summary>
      /// Rows keyed by their installation source (the row's Tag). The scanning thread fills this
      /// dictionary and UI-thread code reads it. A repeated source overwrites the earlier row.
      /// </summary>
      private readonly IDictionary<string, ModuleInfoRow> _modules = new Dictionary<string, ModuleInfoRow> ();
      private readonly ModulesPageView _modulesPageView = new ModulesPageView { Dock = DockStyle.Fill };
      /// <summary>
      /// Key = NAME is what lets ActivePageKey = NAME bring this view to the front.
      /// </summary>
      private readonly Page _page = new Page
                                    {
                                       Caption = LocalizedText.MODULES_PAGE_CAPTION,
                                       Description = LocalizedText.MODULES_PAGE_TOOLTIP,
                                       Key = NAME
                                    };
      private readonly DataSourcePluginLoader _pluginLoader;
      private readonly DataStoreManager _dataStoreManager;

      /// <summary>
      /// Volatile because the scanning thread writes it and UpdateUi reads it on the UI thread. It
      /// becomes true only when the scan produced at least one row.
      /// </summary>
      private volatile bool _scanningDone;

      private PageController _pageController;
      private ItemsTabController _itemsTabController;
      /// <summary>
      /// Banner passed on to ItemsTabController.ShowAllItems.
      /// </summary>
      private Image _bannerImage;

      public ModulesPageController (DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager) : base (NAME, _dependencyControllers)
      {
         // Both arguments are required, so a null here makes ArgumentValidator throw before any
         // field is set.
         ArgumentValidator.ValidateNotNull (pluginLoader, "pluginLoader");
         ArgumentValidator.ValidateNotNull (dataStoreManager, "dataStoreManager");
         _page.ContentControl = _modulesPageView;
         _pluginLoader = pluginLoader;
         _dataStoreManager = dataStoreManager;
      }

      /// <summary>
      /// The controllers dictionary must hold entries for PageController.NAME and
      /// ItemsTabController.NAME, or the indexers below throw KeyNotFoundException.
      /// </summary>
      public override void Init (Model model, View view, IDictionary<string, IController> controllers)
      {
         base.Init (model, view, controllers);
         _scanningDone = false;
         _pageController = (PageController) controllers[PageController.NAME];
         // The page has to be registered before ActivePageKey can be set to NAME further down.
         _pageController.AddNoIconPage (_page);

         // These three subscriptions are mirrored by the removals in Dispose.
         _pageController.HomePage.ModulesButton.Click += ModulesButton_Click;
         _pageController.ActivePageChanged += PageController_ActivePageChanged;
         _modulesPageView.ModulesPanel.Paint += ModulesPanel_Paint;

         _itemsTabController = (ItemsTabController) controllers[ItemsTabController.NAME];
         // Item changes refresh the all-items list, but only while this page is active; see the
         // handlers below.
         _dataStoreManager.Item.ItemsCreated += Item_ItemsCreated;
         _dataStoreManager.Item.ItemsUpdated += Item_ItemsUpdated;
         _dataStoreManager.Item.ItemsDeleted += Item_ItemsDeleted;
         _bannerImage = HomePageImages.TabTitle;

         // When no plugin is loaded at all, the modules page opens at once instead of waiting for
         // the user, even though the scan has not finished yet.
         if (_pluginLoader.LoadedPlugins.Count <= 0)
         {
            _pageController.ActivePageKey = NAME;
         }

         _modulesPageView.BackButton.Click += delegate {
                                                 _pageController.ActivePageKey = PageController.HOME_PAGE_KEY;
         };

         // Scanning runs on its own thread so that directory and metadata parsing does not block
         // the UI. A new Thread is a foreground thread by default.
         var newScanningThread = new Thread (ScanForModules);
         newScanningThread.Start ();
      }

      public override void Dispose ()
      {
         base.Dispose ();
         // Resets the flag so that a later Init starts again from the loading state.
         _scanningDone = false;
         _pageController.RemovePage (NAME);
         _pageController.HomePage.ModulesButton.Click -= ModulesButton_Click;
         _pageController.ActivePageChanged -= PageController_ActivePageChanged;
         _modulesPageView.ModulesPanel.Paint -= ModulesPanel_Paint;
         _dataStoreManager.Item.ItemsCreated -= Item_ItemsCreated;
         _dataStoreManager.Item.ItemsUpdated -= Item_ItemsUpdated;
         _dataStoreManager.Item.ItemsDeleted -= Item_ItemsDeleted;
      }

      private void ShowAllItems (bool updateCurrentAllItemsPage)
      {
         // Every caller in this class passes false for updateCurrentAllItemsPage.
         _itemsTabController.ShowAllItems (Resources.LocalizedText.LIST_ALL_ITEMS_CAPTION, _bannerImage, updateCurrentAllItemsPage);
      }

      /// <summary>
      /// The three item-store handlers are the same apart from their argument type. Off the UI
      /// thread, each one re-posts itself to the sidebar's thread and returns; on that thread it
      /// redraws the all-items list only while this page is active.
      /// </summary>
      private void Item_ItemsCreated (object sender, ItemsCreatedEventArgs e)
      {
         if (View.Sidebar.InvokeRequired)
         {
            // BeginInvoke is asynchronous, so the thread that raised the store event does not wait
            // for the UI.
            View.Sidebar.BeginInvoke (new EventHandler<ItemsCreatedEventArgs> (Item_ItemsCreated), new object[] { sender, e });
            return;
         }

         if (_pageController.ActivePageKey == NAME)
         {
            ShowAllItems (false);
         }
      }

      private void Item_ItemsUpdated (object sender, ItemsUpdatedEventArgs e)
      {
         if (View.Sidebar.InvokeRequired)
         {
            View.Sidebar.BeginInvoke (new EventHandler<ItemsUpdatedEventArgs> (Item_ItemsUpdated), new object[] { sender, e });
            return;
         }

         if (_pageController.ActivePageKey == NAME)
         {
            ShowAllItems (false);
         }
      }

      private void Item_ItemsDeleted (object sender, ItemsDeletedEventArgs e)
      {
         if (View.Sidebar.InvokeRequired)
         {
            View.Sidebar.BeginInvoke (new EventHandler<ItemsDeletedEventArgs> (Item_ItemsDeleted), new object[] { sender, e });
            return;
         }

         if (_pageController.ActivePageKey == NAME)
         {
            ShowAllItems (false);
         }
      }

      /// <summary>
      /// A row counts as installed only when the metadata says the plugin is installed and the
      /// loader also has it loaded. For example, a plugin that is installed on disk but not loaded
      /// shows the Install button.
      /// </summary>
      private ModuleInfoRow AddNewRow (PluginInstallMetadata metadata)
      {
         var info = new ModuleInfoRow (_pageController) {ModuleInstalled = metadata.IsPluginInstalled && _pluginLoader.IsPluginLoaded (metadata.Info)};

         info.ManagePluginButton.Text = info.ModuleInstalled ? LocalizedText.MODULE_UNINSTALL_BUTTON_TEXT : LocalizedText.MODULE_INSTALL_BUTTON_TEXT;
         info.PluginIcon = metadata.PluginIcon;
         // Tag holds the installation source. It becomes the _modules key, and the install handler
         // uses it to choose between a file switch and a folder switch.
         info.Tag = metadata.InstallationSource;
         info.PluginName = metadata.Info.Name;
         info.PluginDesc = metadata.Info.Description;

         // Must come after ModuleInstalled and PluginName are set, because UpdatePluginLink reads
         // both of them.
         UpdatePluginLink (info);

         info.PluginFullName = metadata.Info.Plugin;
         info.PluginDirectory = metadata.InstallationDestination;
         info.FrameworkVersion = metadata.Info.FrameworkVersion;

         // The progress bar stays hidden until the button is clicked.
         info.ManagePluginProgressBar.Visible = false;
         info.ManagePluginProgressBar.Style = ProgressBarStyle.Continuous;
         info.PluginVersion = metadata.Info.Version;
         info.PluginMoreInfoLink = metadata.Info.ModulePage;

         return info;
      }

      /// <summary>
      /// Resets the link to empty. It sets the link to the loaded plugin's page key only when the
      /// row is installed, the loader finds the plugin under the row's PluginName, and that plugin
      /// is Configured. Otherwise the link stays empty.
      /// </summary>
      private void UpdatePluginLink (ModuleInfoRow info)
      {
         info.PluginLink = string.Empty;

         if (info.ModuleInstalled)
         {
            _log.DebugFormat ("Updating the LoadedPlugin.Configured value for plugin({0}).", info.PluginName);
            _pluginLoader.LoadedPlugins.TryGetValue (info.PluginName, out var loadedPlugin);

            if (loadedPlugin != null && loadedPlugin.Configured)
            {
               info.PluginLink = loadedPlugin.PageKey;
            }

            _log.DebugFormat ("The LoadedPlugin.Configured value for plugin({0}) has been updated. Updated value = plugin page key = {1}", info.PluginName, info.PluginLink);
         }
      }

      private void ScanForModules ()
      {
         // Starts from the full parsed metadata set. A plugin from a subfolder of PLUGINS_FOLDER
         // is added only when its name is not already present, so for a name seen in both places
         // the first parse wins.
         var metaDataDictionary = PluginInstallUtility.ParseAllPluginsMetadata ();

         foreach (var pluginFolder in Directory.GetDirectories (PluginInstallUtility.PLUGINS_FOLDER))
         {
            var metaData = PluginInstallUtility.ParsePluginMetadataFromSourceFolder (pluginFolder);

            // Folders that yield null metadata are skipped.
            if (metaData != null && !metaDataDictionary.ContainsKey (metaData.Info.Name))
            {
               metaDataDictionary[metaData.Info.Name] = metaData;
            }
         }

         foreach (var item in metaDataDictionary)
         {
            var info = AddNewRow (item.Value);
            // Rows are keyed by installation source, not by name, so two names sharing one source
            // leave only the last row.
            _modules[(string) info.Tag] = info;
         }

         // An empty scan never sets the flag, so UpdateUi keeps showing the loading state.
         if (_modules.Count > 0)
         {
            _scanningDone = true;
         }

         // Called on the scanning thread; UpdateUi moves itself to the UI thread.
         UpdateUi ();
      }

      /// <summary>
      /// Off the UI thread it re-posts itself and returns. Once scanning is done it stacks every
      /// row in the panel, attaches the click and background-work handlers, and swaps the loading
      /// indicator for the list. Before that it shows only the loading indicator.
      /// </summary>
      private void UpdateUi ()
      {
         if (View.Sidebar.InvokeRequired)
         {
            // ThreadStart serves here only as a parameterless delegate type for BeginInvoke.
            View.Sidebar.BeginInvoke (new ThreadStart (UpdateUi));
            return;
         }

         if (_scanningDone)
         {
            // Rows stack downward with a 5-pixel gap. For example, rows 60 pixels tall land at y =
            // 0, 65 and 130.
            int yAxis = 0;

            foreach (var kvp in _modules)
            {
               //Positioning the location of the Module Install Control
               kvp.Value.Location = new Point (0, yAxis);
               yAxis = yAxis + kvp.Value.Height + 5;
               // Full panel width plus left/right anchoring makes each row stretch when the panel
               // resizes.
               kvp.Value.Width = _modulesPageView.ModulesPanel.Width;
               kvp.Value.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
               // The designer already put the loading indicator at index 0 of this panel, so the
               // rows occupy indices 1 and up; ModulesPanel_Paint relies on this.
               _modulesPageView.ModulesPanel.Controls.Add (kvp.Value);

               // The sender is the button, and its Parent is the row. Uninstalling asks for
               // confirmation first, and "No" leaves the row untouched. Installing starts straight
               // away. Both paths disable the button and show the progress bar before handing off.
               kvp.Value.ManagePluginButton.Click += delegate (object sender, EventArgs e) {
                                                        var senderControl = (ModuleInfoRow) ((Control) sender).Parent;
                                                        bool isPluginInstalled = senderControl.ModuleInstalled;

                                                        if (isPluginInstalled)
                                                        {
                                                           bool uninstallConfirmation = false;

                                                           var result = MessageBox.Show (View.Sidebar, LocalizedText.UNINSTALL_MODULE_CONFIRM_MESSAGE, string.Format (LocalizedText.UNINSTALL_MODULE_CONFIRM_CAPTION, senderControl.PluginName), MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                                                           if (result == DialogResult.Yes)
                                                           {
                                                              uninstallConfirmation = true;
                                                           }

                                                           if (uninstallConfirmation)
                                                           {
                                                              // The link to the plugin page is cleared before the
                                                              // uninstall begins.
                                                              senderControl.PluginLink = string.Empty;
                                                              senderControl.ManagePluginButton.Enabled = false;
                                                              senderControl.ManagePluginButton.Text = LocalizedText.MODULE_UNINSTALLING_BUTTON_TEXT;
                                                              senderControl.ManagePluginProgressBar.Visible = true;

                                                              // The install or uninstall work itself sits in the
                                                              // BackgroundThread handler attached below.
                                                              senderControl.StartBackgroundThread ();
                                                           }
                                                        }
                                                        else
                                                        {
                                                           //Change name to installing and start progress bar
                                                           senderControl.ManagePluginButton.Enabled = false;
                                                           senderControl.ManagePluginButton.Text = LocalizedText.MODULE_INSTALLING_BUTTON_TEXT;
                                                           senderControl.ManagePluginProgressBar.Visible = true;

                                                           senderControl.StartBackgroundThread ();
                                                        }
                                                     };

               // The sender is the row. ModuleInstalled, read at the start, decides between
               // uninstalling and installing.
               kvp.Value.BackgroundThread += delegate (object sender, EventArgs e) {
                                                var senderControl = (ModuleInfoRow) sender;
                                                bool isPluginInstalled = senderControl.ModuleInstalled;

                                                //if module is installed uninstall
                                                if (isPluginInstalled)
                                                {
                                                   try
                                                   {
                                                      // Uninstalls with removeData: true. A false result
                                                      // or any exception reports failure to the row.
                                                      if (_pluginLoader.UninstallPlugin (senderControl.PluginFullName, removeData: true))
                                                      {
                                                         senderControl.ProgressStart = true;
                                                         senderControl.EndBackgroundThread (succeeded: true);
                                                      }
                                                      else
                                                      {
                                                         senderControl.EndBackgroundThread (succeeded: false);
                                                      }
                                                   }
                                                   catch (Exception)
                                                   {
                                                      senderControl.EndBackgroundThread (succeeded: false);
                                                   }

                                                   // Ends here so that an uninstall never falls through
                                                   // into the install steps.
                                                   return;
                                                }

                                                //Else the module is not installed, install
                                                if (senderControl.FrameworkVersion == FrameworkVersion.Fx35.ToString())
                                                {
                                                   if (!FrameworkVersionDetection.IsInstalled (FrameworkVersion.Fx35))
                                                   {
                                                      var fx35RequiredErrorDialog = new Fx35RequiredErrorDialog ();
                                                      fx35RequiredErrorDialog.ShowDialog (senderControl.PluginName);
                                                      senderControl.EndBackgroundThread (succeeded: false);
                                                      return;
                                                   }
                                                }

                                                try
                                                {
                                                   var pluginInstallProc = new Process ();
                                                   // The installer executable is resolved in, and run
                                                   // from, the application's bin folder.
                                                   pluginInstallProc.StartInfo.FileName = Path.Combine (ApplicationPaths.BinFolder, PluginInstallExecutable.EXECUTABLE_NAME);
                                                   pluginInstallProc.StartInfo.WorkingDirectory = ApplicationPaths.BinFolder;

                                                   // An existing file gets the install-plugin switch.
                                                   // Anything else, including a path that does not
                                                   // exist, gets the source-folder switch.
                                                   if (File.Exists (senderControl.Tag as string))
                                                   {
                                                      _log.DebugFormat ("{0} has been identified as a file", senderControl.Tag as string);
                                                      pluginInstallProc.StartInfo.Arguments = PluginInstallExecutable.INSTALL_PLUGIN_SWITCH + " " + StringUtility.QuoteStringWithSpacePrefix (senderControl.Tag as string);
                                                   }
                                                   else
                                                   {
                                                      _log.DebugFormat ("{0} has been identified as a folder", senderControl.Tag as string);
                                                      pluginInstallProc.StartInfo.Arguments = PluginInstallExecutable.INSTALL_PLUGIN_FROM_SOURCE_FOLDER_SWITCH + " " + StringUtility.QuoteStringWithSpacePrefix (senderControl.Tag as string);
                                                   }

                                                   pluginInstallProc.StartInfo.CreateNoWindow = true;
                                                   pluginInstallProc.Start ();
                                                   senderControl.ProgressStart = true;
                                                   // Blocks this handler until the installer exits.
                                                   pluginInstallProc.WaitForExit ();

                                                   // Only exit code 1 counts as failure. Any other
                                                   // code, such as 0 or 2, is treated as success.
                                                   if (pluginInstallProc.ExitCode == 1)
                                                   {
                                                      senderControl.EndBackgroundThread (succeeded: false);
                                                   }
                                                   else
                                                   {
                                                      senderControl.EndBackgroundThread (succeeded: true);
                                                      // Invoke is synchronous, so ScanForNewPlugins runs
                                                      // on the UI thread and finishes before this handler
                                                      // returns.
                                                      View.Sidebar.Invoke (new EventHandler (delegate {
                                                                                                _pluginLoader.ScanForNewPlugins ();
                                                      }));
                                                   }
                                                }
                                                catch (Exception ex)
                                                {
                                                   // Any exception from building or running the
                                                   // process, such as the executable failing to start,
                                                   // is logged and reported to the row as failure.
                                                   _log.Error ("Plugin installation failed", ex);
                                                   senderControl.EndBackgroundThread (succeeded: false);
                                                }
                                             };
            }

            // Refresh forces a repaint so ModulesPanel_Paint draws the separator lines for the
            // rows just added.
            _modulesPageView.LoadingIndicator.Visible = false;
            _modulesPageView.ModulesPanel.Visible = true;
            _modulesPageView.BackButtonPanel.Visible = true;
            _modulesPageView.ModulesPanel.Refresh ();

            // Repeats the check from Init so that, with no plugins loaded, the finished list is
            // brought to the front.
            if (_pluginLoader.LoadedPlugins.Count <= 0)
            {
               _pageController.ActivePageKey = NAME;
            }
         }
         else
         {
            // Reached when the scan has not produced any rows.
            _modulesPageView.ModulesPanel.Visible = false;
            _modulesPageView.BackButtonPanel.Visible = false;
            _modulesPageView.LoadingIndicator.Visible = true;
            _modulesPageView.LoadingIndicator.Focus ();
         }
      }

      private void ModulesButton_Click (object sender, EventArgs args)
      {
         _pageController.ActivePageKey = NAME;
      }

      /// <summary>
      /// Runs only while this page is active and the list is showing. It hides the description on
      /// rows whose progress bar is visible, and it re-reads each link so it follows the loader's
      /// current Configured state.
      /// </summary>
      private void PageController_ActivePageChanged (object sender, ActivePageChangedEventArgs e)
      {
         if (_pageController.ActivePageKey == NAME && _modulesPageView.ModulesPanel.Visible)
         {
            foreach (var kvp in _modules)
            {
               kvp.Value.PluginDescLabel.Visible = !kvp.Value.ManagePluginProgressBar.Visible;

               UpdatePluginLink (kvp.Value);
            }
         }
      }

      private void ModulesPanel_Paint (object sender, PaintEventArgs e)
      {
         // The pen is disposed at the end of each paint.
         using (var pen = new Pen (new SolidBrush (Color.LightGray)))
         {
            if (_modulesPageView.ModulesPanel.Controls.Count > 1)
            {
               // Starts at index 1 to skip the loading indicator, then draws a light gray line one
               // pixel above each row's top edge.
               for (int i = 1; i < _modulesPageView.ModulesPanel.Controls.Count; i++)
               {
                  var rectArea = _modulesPageView.ModulesPanel.Controls[i];
                  e.Graphics.DrawLine(pen, rectArea.Left, rectArea.Top -1, rectArea.Right, rectArea.Top - 1);
               }
            }
         }
      }
   }
}
