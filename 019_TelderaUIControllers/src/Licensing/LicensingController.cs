/*
 * Keeps the licence state of each loaded data-source module and enforces it in the UI. Once
 * plug-ins finish loading, a background thread checks every configured module that is loaded as a
 * plug-in. It stores full or trial licences in shared maps under one static lock, and raises
 * expiring or expired events. The check repeats every six hours, or sooner when a plug-in loads.
 * Those events are handled on the sidebar's UI thread, which blocks or redirects page changes to
 * invalid modules and shows an activation dialog. Init must run before the loader's
 * PluginsLoadCompleted event, since the thread is only started from that handler.
 */
namespace Teldera.UI.Controllers.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Teldera.Plugin.DataSource;
    using Teldera.UI.Controllers.PageModule;
    using Teldera.UI.Framework;
    using Teldera.Utility;
    using Wintellect.PowerCollections;
    using log4net;
    using Teldera.UI.Resources;
    using View = Teldera.UI.Framework.View;

    public class LicensingController : BaseController
    {
        #region Constants and Fields

        public const string NAME = "LicensingController";

        /// <summary>
        /// Static, so every instance shares it; it guards all five module collections. Monitor
        /// locks are reentrant, so a method that already holds it can call
        /// ShowModuleLicenseInformation, which takes it again on the same thread.
        /// </summary>
        private static readonly object locker = new object();

        private static readonly ILog Log = LogManager.GetLogger(typeof(LicensingController));

        #endregion

        #region Fields

        /// <summary>
        /// Source of the loaded plug-in names and icons; a configured module is only checked when a
        /// plug-in with the same name is loaded.
        /// </summary>
        private readonly DataSourcePluginLoader dataSourcePluginLoader;

        /// <summary>
        /// Key = module name, Value = license
        /// </summary>
        private readonly IDictionary<string, IClientLicense> modulesLicenses = new Dictionary<string, IClientLicense>();

        /// <summary>
        /// Full licence object per module, stored even when its file failed to load, so the
        /// activation dialog can be given that object and reload it after activation.
        /// </summary>
        private readonly IDictionary<string, FullClientLicense> modulesFullLicenses = new Dictionary<string, FullClientLicense>();

        /// <summary>
        /// Modules whose check failed or that were reported expired; page changes to them are
        /// cancelled. Entries leave this set only when the activation dialog loads a full licence.
        /// </summary>
        private readonly Set<string> modulesWithInvalidLicense = new Set<string>();

        /// <summary>
        /// Modules whose dialog has been shown at least once; only the expiring handler consults
        /// it, so an expiring warning pops up by itself at most once per module.
        /// </summary>
        private readonly Set<string> modulesWhoseLicenseInformationHasBeenShown = new Set<string>();

        /// <summary>
        /// Key = module name, Value = days left
        /// </summary>
        private readonly IDictionary<string, int> modulesWithExpiringLicense = new Dictionary<string, int>();

        /// <summary>
        /// One dialog reused for every menu opening; its list is rebuilt by
        /// LicensingController_LicenseInfoUpdated.
        /// </summary>
        private readonly LicenseInformationDialog licenseInformationDialog = new LicenseInformationDialog();

        /// <summary>
        /// Controllers this one depends on; Init casts the PageController entry directly.
        /// </summary>
        private static readonly string[] RequiredPages = new[] { PageController.NAME };

        private PageController pageController;

        /// <summary>
        /// Null until plug-ins finish loading; PluginLoaded is only subscribed after it is started.
        /// </summary>
        private Thread licenseCheckingThread;

        #endregion

        #region Constructors and Destructors

        public LicensingController(DataSourcePluginLoader pluginLoader) : base(NAME, RequiredPages)
        {
            dataSourcePluginLoader = pluginLoader;
        }

        #endregion

        #region Public Events

        public event EventHandler<LicenseExpiringEventArgs> LicenseExpiring;

        public event EventHandler<LicenseExpiredEventArgs> LicenseExpired;

        /// <summary>
        /// Raised when the user closes the activation dialog without OK while the module is still
        /// invalid; this class does not subscribe to it.
        /// </summary>
        public event EventHandler<LicenseExpiredEventArgs> LicenseExpiredAndNotActivated;

        public event EventHandler LicenseInfoUpdated;

        #endregion

        #region Public Methods

        /// <summary>
        /// Wires the controller to the page controller, its own events and the sidebar menu item.
        /// The licence menu item stays hidden until the first full check pass ends. PluginLoaded is
        /// not subscribed here but after the checking thread starts, so its Interrupt call always
        /// finds a thread.
        /// </summary>
        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            pageController = (PageController) controllers[PageController.NAME];

            pageController.BeforeActivePageChange += PageController_ActivePageChanging;

            LicenseExpiring += LicensingController_LicenseExpiring;

            LicenseExpired += LicensingController_LicenseExpired;

            LicenseInfoUpdated += LicensingController_LicenseInfoUpdated;

            view.Sidebar.MenuItems.LicenseInfoToolStripMenuItem.Visible = false;

            view.Sidebar.MenuItems.LicenseInfoToolStripMenuItem.Click += LicenseInformationToolStripMenuItem_Click;

            dataSourcePluginLoader.PluginsLoadCompleted += DataSourcePluginLoader_PluginsLoadCompleted;
        }

        /// <summary>
        /// Unsubscribes everything Init and the load-complete handler attached, then wakes the
        /// checking thread and waits for it to exit; the thread's loop ends once Disposed reads
        /// true.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            pageController.BeforeActivePageChange -= PageController_ActivePageChanging;

            LicenseExpiring -= LicensingController_LicenseExpiring;

            LicenseExpired -= LicensingController_LicenseExpired;

            LicenseInfoUpdated -= LicensingController_LicenseInfoUpdated;

            View.Sidebar.MenuItems.LicenseInfoToolStripMenuItem.Click -= LicenseInformationToolStripMenuItem_Click;

            dataSourcePluginLoader.PluginsLoadCompleted -= DataSourcePluginLoader_PluginsLoadCompleted;

            dataSourcePluginLoader.PluginLoaded -= DataSourcePluginLoader_PluginLoaded;

            if (licenseCheckingThread != null)
            {
                try
                {
                    // Interrupt ends a six-hour sleep early; if the thread is not blocked, the
                    // interrupt stays pending and is raised at its next blocking call.
                    licenseCheckingThread.Interrupt();
                }
                catch
                {
                }

                // Blocks until the thread's loop ends, so the maps are not cleared while it may
                // still be writing them.
                licenseCheckingThread.Join();
            }

            licenseCheckingThread = null;

            modulesFullLicenses.Clear();

            modulesLicenses.Clear();
        }

        /// <summary>
        /// Reads only the invalid set: a module never checked, or not configured for licensing,
        /// counts as valid.
        /// </summary>
        public bool IsModuleLicenseValid(string moduleName)
        {
            lock (locker)
            {
                return !modulesWithInvalidLicense.Contains(moduleName);
            }
        }

        #endregion

        /// <summary>
        /// Raised from the checking thread, so subscribers run on that thread; this class's own
        /// handler marshals itself to the UI.
        /// </summary>
        protected virtual void OnLicenseExpiring(LicenseExpiringEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (LicenseExpiring != null)
            {
                LicenseExpiring(this, e);
            }
        }

        protected virtual void OnLicenseExpired(LicenseExpiredEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (LicenseExpired != null)
            {
                LicenseExpired(this, e);
            }
        }

        protected virtual void OnLicenseExpiredAndNotActivated(LicenseExpiredEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (LicenseExpiredAndNotActivated != null)
            {
                LicenseExpiredAndNotActivated(this, e);
            }
        }

        protected virtual void OnLicenseInfoUpdated(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (LicenseInfoUpdated != null)
            {
                LicenseInfoUpdated(this, e);
            }
        }

        /// <summary>
        /// Runs before the page switch. Pages whose caption is not a configured module pass
        /// untouched. An invalid module's switch is cancelled and handled as expired. For both
        /// invalid and expiring modules, the licence dialog is queued to show after the event
        /// returns.
        /// </summary>
        private void PageController_ActivePageChanging(object sender, BeforeActivePageChangeEventArgs e)
        {
            bool licensedModule;
            try
            {
                // The page caption serves as the module name in every licence map.
                licensedModule = LicensingConfiguration.Modules.ContainsKey(e.NewActivePage.Caption);
            }
            catch (TypeInitializationException exception)
            {
                // The licence table is built from the hidden string table. Where that can't be
                // read, a plug-in's page (a licensed module) is refused and the other pages open.
                Log.Error("The licence table can't be read.", exception);
                e.CancelActivePageChange = dataSourcePluginLoader.AllPlugins.ContainsKey(e.NewActivePage.Caption);
                return;
            }

            if (!licensedModule)
            {
                //Not a module that has licensing
                return;
            }

            bool moduleHasInvalidLicense = false;
            bool moduleLicenseIsExpiring = false;
            // Both flags are read under one lock, so they reflect the same moment of the checking
            // thread's writes.
            lock (locker)
            {
                moduleHasInvalidLicense = modulesWithInvalidLicense.Contains(e.NewActivePage.Caption);
                moduleLicenseIsExpiring = modulesWithExpiringLicense.ContainsKey(e.NewActivePage.Caption);
            }

            if (!moduleHasInvalidLicense && !moduleLicenseIsExpiring)
            {
                return;
            }

            if (moduleHasInvalidLicense)
            {
                e.CancelActivePageChange = true;
                // Called directly rather than raised, so only this class's handler runs; re-adding
                // the module to the invalid set is skipped by its Contains check.
                LicensingController_LicenseExpired(this, new LicenseExpiredEventArgs(e.NewActivePage.Caption));
            }

            // BeginInvoke defers the modal dialog until this handler and the page switch in
            // progress have finished.
            View.Sidebar.BeginInvoke(new EventHandler(delegate
            {
                ShowModuleLicenseInformation(e.NewActivePage.Caption);
            }));
        }

        /// <summary>
        /// Records the days left and shows the dialog at once if the module is the active page and
        /// its dialog has not been shown yet. When called from the checking thread it re-posts
        /// itself with BeginInvoke, so that thread does not wait.
        /// </summary>
        private void LicensingController_LicenseExpiring(object sender, LicenseExpiringEventArgs e)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.BeginInvoke(new EventHandler<LicenseExpiringEventArgs>(LicensingController_LicenseExpiring), sender, e);
                return;
            }

            lock (locker)
            {
                modulesWithExpiringLicense[e.ModuleName] = e.DaysLeft;

                if (pageController.GetPage(pageController.ActivePageKey).Caption == e.ModuleName &&
                    !modulesWhoseLicenseInformationHasBeenShown.Contains(e.ModuleName))
                {
                    ShowModuleLicenseInformation(e.ModuleName);
                }
            }
        }

        /// <summary>
        /// Uses Invoke, so the checking thread waits until the module is marked invalid and the UI
        /// has reacted. An expired module stops counting as expiring, which makes its dialog show
        /// -1 days left. If its page is open, the user is moved to the home page before the dialog
        /// appears.
        /// </summary>
        private void LicensingController_LicenseExpired(object sender, LicenseExpiredEventArgs e)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.Invoke(new EventHandler<LicenseExpiredEventArgs>(LicensingController_LicenseExpired), sender, e);
                return;
            }

            lock (locker)
            {
                modulesWithExpiringLicense.Remove(e.ModuleName);

                if (!modulesWithInvalidLicense.Contains(e.ModuleName))
                {
                    modulesWithInvalidLicense.Add(e.ModuleName);
                }
            }

            if (pageController.GetPage(pageController.ActivePageKey).Caption == e.ModuleName)
            {
                pageController.ActivePageKey = PageController.HOME_PAGE_KEY;

                ShowModuleLicenseInformation(e.ModuleName);
            }
        }

        /// <summary>
        /// Shows the activation dialog for a module and applies its outcome. The module must
        /// already be in modulesFullLicenses and modulesLicenses, as filled by the checking thread;
        /// otherwise the dictionary indexers throw KeyNotFoundException.
        /// </summary>
        private void ShowModuleLicenseInformation(string moduleName)
        {
            FullClientLicense fullLicense = null;
            // Stays -1 when the module is invalid and has no expiring entry; otherwise the days
            // come from the expiring map or are computed from the end date.
            int daysLeft = -1;
            bool isTrialLicense;
            Image moduleIcon;

            lock (locker)
            {
                fullLicense = modulesFullLicenses[moduleName];

                if (modulesWithExpiringLicense.ContainsKey(moduleName))
                {
                    daysLeft = modulesWithExpiringLicense[moduleName];
                }
                else if (!modulesWithInvalidLicense.Contains(moduleName))
                {
                    // Whole days from today to the effective end date; an end date ten days after
                    // today gives 10, and the cast drops any fraction.
                    daysLeft = (int) (modulesLicenses[moduleName].EffectiveEndDate - DateTime.Now.Date).TotalDays;
                }

                isTrialLicense = modulesLicenses[moduleName].IsTrial;

                // Marking it here stops the expiring handler from showing the dialog again for
                // this module.
                modulesWhoseLicenseInformationHasBeenShown.Add(moduleName);
            }

            // Icon is fetched outside the lock, at 48 by 48 pixels.
            moduleIcon =
                dataSourcePluginLoader.GetPluginIcon(moduleName, new Size(48, 48)).ToBitmap();

            ActivationDialog ad = new ActivationDialog(
                fullLicense,
                LicensingConfiguration.Modules[moduleName].PurchaseOrSupportLink,
                moduleName,
                daysLeft,
                isTrialLicense,
                moduleIcon, LicensingConfiguration.Modules[moduleName].IsEnterprise);

            // OK leads to a reload of the full licence file. If that succeeds, the full licence
            // replaces any trial in both maps and the module's invalid and expiring entries are
            // cleared.
            if (ad.ShowDialog(View.Sidebar) == DialogResult.OK)
            {
                if (fullLicense.LoadFile())
                {
                    lock (locker)
                    {
                        modulesFullLicenses[moduleName] = fullLicense;
                        modulesLicenses[moduleName] = fullLicense;

                        if (modulesWithInvalidLicense.Contains(moduleName))
                        {
                            modulesWithInvalidLicense.Remove(moduleName);
                        }

                        modulesWithExpiringLicense.Remove(moduleName);
                    }
                }

                // Raised whether or not the reload succeeded, so the information list is rebuilt
                // either way.
                OnLicenseInfoUpdated(EventArgs.Empty);
            }
            else
            {
                // On any other result, subscribers hear only of modules still invalid; an expiring
                // but valid module raises nothing.
                lock (locker)
                {
                    if (modulesWithInvalidLicense.Contains(moduleName))
                    {
                        OnLicenseExpiredAndNotActivated(new LicenseExpiredEventArgs(moduleName));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the information dialog's list from modulesLicenses, one row per module that
        /// received a licence object. Invoke makes a call from the checking thread wait until the
        /// list is rebuilt.
        /// </summary>
        private void LicensingController_LicenseInfoUpdated(object sender, EventArgs e)
        {
            if (View.Sidebar.InvokeRequired)
            {
                View.Sidebar.Invoke(new EventHandler(LicensingController_LicenseInfoUpdated), sender, e);
                return;
            }

            licenseInformationDialog.LicenseInfoListView.Items.Clear();

            lock (locker)
            {
                foreach (KeyValuePair<string, IClientLicense> kvp in modulesLicenses)
                {
                    // Columns are module name, Trial or Full, then Expired or the whole days left
                    // computed as in ShowModuleLicenseInformation, and an empty fourth cell that
                    // the link label covers.
                    licenseInformationDialog.LicenseInfoListView.Items.Add(
                        new ListViewItem(
                            new[]
                                {
                                    kvp.Key,
                                    (kvp.Value.IsTrial ? "Trial" : "Full"),
                                    (modulesWithInvalidLicense.Contains(kvp.Key)
                                         ? "Expired"
                                         : String.Format(CultureInfo.CurrentCulture, "{0} days",
                                                         (int)(kvp.Value.EffectiveEndDate - DateTime.Now.Date).TotalDays)),
                                    string.Empty
                                }));

                    ModuleLicenseInfo moduleLicenseInfo = LicensingConfiguration.Modules[kvp.Key];

                    string linkLabelText = "Purchase Upgrade...";

                    if (moduleLicenseInfo.IsEnterprise)
                    {
                        linkLabelText = "Support...";
                    }

                    // Tag carries the module name, so LinkLabel_LinkClicked knows which module's
                    // dialog to open.
                    LinkLabel linkLabel = new LinkLabel { Tag = kvp.Key, Text = linkLabelText, AutoSize = true, BackColor = System.Drawing.Color.Transparent};
                    linkLabel.LinkClicked += LinkLabel_LinkClicked;

                    // Column index 3 is the fourth, empty cell; Items.Count - 1 targets the row
                    // just added.
                    licenseInformationDialog.LicenseInfoListView.AddEmbeddedControl(linkLabel, 3, licenseInformationDialog.LicenseInfoListView.Items.Count - 1);
                }
            }
        }

        private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LinkLabel linkLabel = (LinkLabel)sender;
            string moduleName = (string)linkLabel.Tag;
            ShowModuleLicenseInformation(moduleName);
        }

        private void LicenseInformationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            licenseInformationDialog.ShowDialog(View.Sidebar);
        }

        /// <summary>
        /// Starts the checking thread, then subscribes to PluginLoaded so that later plug-in loads
        /// trigger an early recheck.
        /// </summary>
        private void DataSourcePluginLoader_PluginsLoadCompleted(object sender, EventArgs e)
        {
            licenseCheckingThread = new Thread(() =>
            {
                // Each pass walks the configured modules, sets up and validates their licences,
                // then sleeps six hours unless interrupted.
                while (!Disposed)
                {
                    try
                    {
                        foreach (var moduleLicenseInfo in LicensingConfiguration.Modules)
                        {
                            // Configured modules without a loaded plug-in are skipped and keep
                            // whatever state they had.
                            if (dataSourcePluginLoader.AllPlugins.ContainsKey(moduleLicenseInfo.Key))
                            {
                                FullClientLicense fullLicense =
                                    new FullClientLicense(moduleLicenseInfo.Value.FullLicenseFilePath, moduleLicenseInfo.Value.ProductOptionId);

                                lock (locker)
                                {
                                    // Stored before LoadFile, so the activation dialog can later
                                    // retry loading this same object even when no full licence
                                    // file exists yet.
                                    modulesFullLicenses[moduleLicenseInfo.Key] = fullLicense;
                                }

                                // Fallback order: the full licence file, then an existing trial
                                // file, then a fresh trial that is loaded again.
                                if (!fullLicense.LoadFile())
                                {
                                    Log.DebugFormat("Full license NOT FOUND for the module with the name: {0}.", moduleLicenseInfo.Key);

                                    TrialClientLicense trialLicense = new TrialClientLicense(
                                        moduleLicenseInfo.Value.FullLicenseFilePath,
                                        moduleLicenseInfo.Value.TrialLicenseFilePath,
                                        moduleLicenseInfo.Value.TrialLicenseFileAliases
                                        );

                                    lock (locker)
                                    {
                                        modulesLicenses[moduleLicenseInfo.Key] = trialLicense;
                                    }

                                    if (!trialLicense.LoadFile())
                                    {
                                        if (!trialLicense.CreateFreshTrial() || !trialLicense.LoadFile())
                                        {
                                            Log.Error(
                                                String.Format(CultureInfo.CurrentCulture, "Failed to assign the License for Teldera.  The error number and message are {0} and {1} (respectively).",
                                                              trialLicense.LastError.ErrorNumber, trialLicense.LastError.ErrorString), trialLicense.LastError.ErrorException);
                                            // The trial object stays in modulesLicenses, but on
                                            // this pass the module is neither validated nor added
                                            // to the invalid set.
                                            continue; //There is nothing more we can do with this license.  So lets continue.
                                        }

                                        Log.DebugFormat("t001 trial created for the module with the name: {0}.", moduleLicenseInfo.Key);
                                    }
                                }
                                else
                                {
                                    Log.DebugFormat("Full license FOUND for the module with the name: {0}.", moduleLicenseInfo.Key);

                                    lock (locker)
                                    {
                                        modulesLicenses[moduleLicenseInfo.Key] = fullLicense;
                                    }
                                }

                                IClientLicense currentLicense = null;

                                lock (locker)
                                {
                                    currentLicense = modulesLicenses[moduleLicenseInfo.Key];
                                }

                                // A failed check adds the module to the invalid set and raises
                                // LicenseExpired, which blocks the module's page and sends the
                                // user away from it.
                                if (!currentLicense.IsValid())
                                {
                                    lock (locker)
                                    {
                                        modulesWithInvalidLicense.Add(moduleLicenseInfo.Key);
                                    }

                                    try
                                    {
                                        // Subscriber exceptions are logged, so one failing handler
                                        // does not stop the pass before later modules.
                                        OnLicenseExpired(new LicenseExpiredEventArgs(moduleLicenseInfo.Key));
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("One or more event handlers for LicenseExpired event have generated an unhandled exception.", e);
                                    }

                                    Log.Warn(
                                        String.Format(CultureInfo.CurrentCulture,
                                                      "The license for the {0} module is NOT VALID.  Please order an upgrade.  Error: {1}.",
                                                      moduleLicenseInfo.Key, LicensingConfiguration.GetErrorMessage((com.softwarekey.Client.Licensing.License)currentLicense)),
                                        ((com.softwarekey.Client.Licensing.License)currentLicense).LastError.ErrorException);
                                }
                                else
                                {
                                    TimeSpan ts = currentLicense.EffectiveEndDate - DateTime.Now.Date;

                                    // Warning window: trials warn within 30 days, full licences
                                    // within 7. A trial ending in 25 days fires LicenseExpiring
                                    // with 25, while a full licence ending in 10 days fires
                                    // nothing.
                                    if ((currentLicense.IsTrial && ts.TotalDays <= 30) ||
                                        (!currentLicense.IsTrial && ts.TotalDays <= 7))
                                    {
                                        // Fire LicenseExpiring event before the real expire date occurs
                                        try
                                        {
                                            OnLicenseExpiring(new LicenseExpiringEventArgs(moduleLicenseInfo.Key, (int)ts.TotalDays));
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Error("One or more event handlers for LicenseExpiring event have generated an unhandled exception.", e);
                                        }
                                    }

                                    Log.DebugFormat("Module [{0}]'s License is OK for another {1} days.", moduleLicenseInfo.Key, ts.TotalDays);
                                }
                            }
                        }

                        // Skipped once disposed so no UI is touched during teardown. The menu item
                        // is shown through Invoke because this code runs on the checking thread.
                        if (!Disposed)
                        {
                            OnLicenseInfoUpdated(EventArgs.Empty);

                            this.View.Sidebar.Invoke(new EventHandler(delegate {
                                View.Sidebar.MenuItems.LicenseInfoToolStripMenuItem.Visible = true;
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception ends the pass early; modules not yet reached keep their
                        // previous state until the next pass.
                        Log.Error("Error checking license dates.  Will continue to run but you should not go into production with this error.", e);
                        if (e is TypeInitializationException)
                        {
                            // Without the licence table no loaded module counts as licensed.
                            lock (locker)
                            {
                                foreach (string pluginName in dataSourcePluginLoader.AllPlugins.Keys)
                                {
                                    modulesWithInvalidLicense.Add(pluginName);
                                }
                            }
                        }
                    }
                    if (!Disposed)
                    {
                        try
                        {
                            // Six hours between passes; an Interrupt from PluginLoaded or Dispose
                            // ends the wait early, and the loop then rechecks Disposed.
                            Thread.Sleep(TimeSpan.FromHours(6));
                        }
                        catch (ThreadInterruptedException)
                        {
                            //This exception is OK because the sleep is interrupted when a plugin is loaded
                            //or when this controller is disposed.
                        }
                    }
                }
            });

            licenseCheckingThread.Start();

            dataSourcePluginLoader.PluginLoaded += DataSourcePluginLoader_PluginLoaded;
        }

        private void DataSourcePluginLoader_PluginLoaded(object sender, PluginEventArgs<IDataSourcePlugin> e)
        {
            try
            {
                // Wakes the thread so a newly loaded plug-in is checked straight away rather than
                // after the current sleep.
                licenseCheckingThread.Interrupt();
            }
            catch (Exception)
            {
                //No action required.
            }
        }
    }
}
