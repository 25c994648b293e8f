/*
 * Lets the user edit the plugin's WellView database connection settings, stores accepted settings
 * in the data store's user data, and notifies subscribers when they change. The constructor loads
 * saved properties under the current key, falling back to the older key. Show fills a reusable
 * dialog from defaults or the loaded properties, then loops until the user cancels or a background
 * connection check passes. Only a passing check saves the dialog's properties, and it raises
 * ConfigurationChanged unless they equal the previous ones. While the dialog is open, UDL
 * parameter changes reload its profile list through Fill.
 */
namespace Teldera.Plugin.DataSource.PelotonWellView
{
    public class ConfigurationController
    {
        /// <summary>
        /// User-data key that Show writes and the constructor reads first; the methods below repeat
        /// the same string literally.
        /// </summary>
        public const string CONFIG_KEY = "Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties";

        /// <summary>
        /// Older key, read only as a constructor fallback; settings found there are written under
        /// CONFIG_KEY the next time Show succeeds.
        /// </summary>
        public const string CONFIG_KEY_OLD = "Teldera.Plugin.DataSource.Peloton.WellView.PelotonWellViewDataSourcePlugin";

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Teldera.Plugin.DataSource.PelotonWellView.ConfigurationController));

        private readonly RegistrationManager registrationManager;

        private readonly Teldera.DataStore.DataStoreManager dataStoreManager;

        /// <summary>
        /// One dialog instance serves every Show call, so whatever state it keeps carries over
        /// between calls.
        /// </summary>
        private readonly Teldera.Plugin.DataSource.PelotonWellView.ConfigurationDialog configurationDialog = new Teldera.Plugin.DataSource.PelotonWellView.ConfigurationDialog();

        private Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties configurationProperties;

        /// <summary>
        /// Set from the registration manager's lock state each time Show opens the dialog.
        /// </summary>
        private bool isDataStoreLockedOnOpen;

        public ConfigurationController(Teldera.DataStore.DataStoreManager dataStoreManager)
        {
            Teldera.Utility.ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
            this.dataStoreManager = dataStoreManager;
            this.registrationManager = new RegistrationManager(dataStoreManager);
            // A null result means nothing is stored under the current key. The old key is then
            // tried. If both are missing, the field stays null and Show starts from default
            // filenames.
            this.configurationProperties = (Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties)dataStoreManager.UserData.TryGetUserData("Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties");
            if (this.configurationProperties == null)
            {
                this.configurationProperties = (Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties)dataStoreManager.UserData.TryGetUserData("Teldera.Plugin.DataSource.Peloton.WellView.PelotonWellViewDataSourcePlugin");
            }
        }

        public Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties ConfigurationProperties
        {
            get
            {
                return this.configurationProperties;
            }
        }

        public event System.EventHandler<Teldera.Plugin.DataSource.PelotonWellView.ConfigurationChangedEventArgs> ConfigurationChanged;

        public void Show(System.Windows.Forms.IWin32Window owner)
        {
            Teldera.Utility.ArgumentValidator.ValidateNotNull(this.dataStoreManager, "dataStoreManager");
            // Refreshed on every Show, so it reflects the lock state at this opening rather than
            // at construction.
            this.isDataStoreLockedOnOpen = this.registrationManager.IsLocked();
            if (this.configurationProperties == null)
            {
                // Missing defaults become empty strings because Fill calls UdlFilename.Length,
                // which would throw on null.
                string filenameWVDatabase = Teldera.Plugin.DataSource.PelotonWellView.WellViewDatabaseUtility.TryGetDefaultDbFilename() ?? string.Empty;
                string filenameLibrary = Teldera.Plugin.DataSource.PelotonWellView.WellViewDatabaseUtility.TryGetDefaultLibraryDbFilename() ?? string.Empty;
                string filenameUdl = Teldera.Plugin.DataSource.PelotonWellView.WellViewDatabaseUtility.TryGetDefaultUdlDbFilename() ?? string.Empty;
                Teldera.Plugin.DataSource.PelotonWellView.ConnectionParameters connectioParameters = new Teldera.Plugin.DataSource.PelotonWellView.ConnectionParameters
                {
                    Filename = filenameWVDatabase,
                    LibraryFilename = filenameLibrary,
                    LibraryPassword = "<LIBRARY_PASSWORD>",
                    UdlFilename = filenameUdl,
                    UdlPassword = "<UDL_PASSWORD>"
                };
                // With useUdlDatabase true, Fill loads profiles on this thread without a wait
                // dialog and only logs load errors.
                this.Fill(connectioParameters, useUdlDatabase: true);
                this.configurationDialog.ConfigurationProperties = new Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties
                {
                    ConnectionParameters = connectioParameters
                };
                // Only a fresh configuration clears the dialog's database choice; an existing one
                // keeps its choice.
                this.configurationDialog.ClearDatabaseChoice();
            }
            else
            {
                this.Fill(this.configurationProperties.ConnectionParameters, useUdlDatabase: true);
                if (this.configurationProperties.UdlProfile == null)
                {
                    // Without a selected UDL profile the UDL password is reset to the same fixed
                    // string used for new configurations.
                    this.configurationProperties.ConnectionParameters.UdlPassword = "<UDL_PASSWORD>";
                }

                this.configurationDialog.ConfigurationProperties = this.configurationProperties;
            }

            // Subscribed only while the dialog loop runs and removed at the end, so repeated Show
            // calls never stack handlers.
            this.configurationDialog.UdlDatabaseParametersChanged += new System.EventHandler(this.OnUdlDatabaseParametersChanged);
            bool exit;
            do
            {
                // Any result other than OK leaves exit true, so cancelling ends the loop without
                // saving.
                exit = true;
                if (this.configurationDialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
                {
                    Teldera.Plugin.DataSource.PelotonWellView.ConnectionParameters connectionParameters = this.configurationDialog.ConfigurationProperties.ConnectionParameters;
                    // Starts as Other so that, if the background delegate never assigns a result,
                    // the default failure branch runs.
                    Teldera.Plugin.DataSource.PelotonWellView.CheckConnectionResult checkConnectionResult = Teldera.Plugin.DataSource.PelotonWellView.CheckConnectionResult.Other;
                    Teldera.UI.Controls.WaitDialog waitDialog = new Teldera.UI.Controls.WaitDialog(Teldera.Plugin.DataSource.PelotonWellView.Resources.WindowNameText, Teldera.Plugin.DataSource.PelotonWellView.Resources.MsgCheckConnection);
                    // The check runs on the wait dialog's background thread. Closing the dialog
                    // there ends the modal ShowDialog below, and only then is
                    // checkConnectionResult read.
                    waitDialog.BackgroundThread += delegate (System.Object sender, System.EventArgs args)
                    {
                        checkConnectionResult = Teldera.Plugin.DataSource.PelotonWellView.WellViewDatabaseUtility.CheckConnection(connectionParameters);
                        waitDialog.Close();
                    };
                    waitDialog.ShowDialog(owner);
                    switch (checkConnectionResult)
                    {
                        case Teldera.Plugin.DataSource.PelotonWellView.CheckConnectionResult.NoError:
                            {
                                Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties oldConfigurationProperties = this.configurationProperties;
                                this.configurationProperties = this.configurationDialog.ConfigurationProperties;
                                // Saved even when unchanged; only the event is skipped for equal
                                // properties.
                                this.dataStoreManager.UserData.SetUserData("Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties", this.configurationProperties);
                                // With no previous properties, the event is always raised and
                                // carries a null old value.
                                if (oldConfigurationProperties != null && oldConfigurationProperties.Equals(this.configurationProperties))
                                {
                                    break;
                                }

                                this.OnConfigurationChanged(new Teldera.Plugin.DataSource.PelotonWellView.ConfigurationChangedEventArgs(oldConfigurationProperties));
                                break;
                            }

                        case Teldera.Plugin.DataSource.PelotonWellView.CheckConnectionResult.UnsupportedVersion:
                            System.Windows.Forms.MessageBox.Show(waitDialog, Teldera.Plugin.DataSource.PelotonWellView.Resources.WarningMsgUnsupportedVersion, Teldera.Plugin.DataSource.PelotonWellView.Resources.WindowNameText, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            // Clearing exit reopens the same dialog, which still holds the user's
                            // entries for correction.
                            exit = false;
                            break;
                        // Covers Other and any result not listed above, such as a check that never
                        // completed.
                        default:
                            System.Windows.Forms.MessageBox.Show(waitDialog, Teldera.Plugin.DataSource.PelotonWellView.Resources.WarningMsgWrongDbFile, Teldera.Plugin.DataSource.PelotonWellView.Resources.WindowNameText, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            exit = false;
                            break;
                    }
                }
            } while (!exit);
            this.configurationDialog.UdlDatabaseParametersChanged -= new System.EventHandler(this.OnUdlDatabaseParametersChanged);
        }

        /// <summary>
        /// Subscribers are notified before CleanDatabase runs, so they see the cleared properties
        /// while the database has not yet been cleaned.
        /// </summary>
        public void ClearConfigurationProperties()
        {
            this.configurationProperties = null;
            this.dataStoreManager.UserData.DeleteUserData("Teldera.Plugin.DataSource.PelotonWellView.ConfigurationProperties");
            // The parameterless event args carry no old properties.
            this.OnConfigurationChanged(new Teldera.Plugin.DataSource.PelotonWellView.ConfigurationChangedEventArgs());
            new Teldera.Plugin.DataSource.PelotonWellView.PelotonWellViewDataSourcePluginInstaller().CleanDatabase(true, this.dataStoreManager);
        }

        /// <summary>
        /// Raises ConfigurationChanged for any subscribers; a null e throws before any handler
        /// runs.
        /// </summary>
        protected virtual void OnConfigurationChanged(Teldera.Plugin.DataSource.PelotonWellView.ConfigurationChangedEventArgs e)
        {
            Teldera.Utility.ArgumentValidator.ValidateNotNull(e, "e");
            // The null check skips the call when no handler is attached.
            if (this.ConfigurationChanged != null)
            {
                this.ConfigurationChanged(this, e);
            }
        }

        /// <summary>
        /// Loads UDL profiles into the dialog. True is the quiet initial load used by Show. False
        /// is the interactive reload after the user edits UDL parameters, which shows progress and
        /// error messages. An empty UdlFilename or a failed load in either mode leaves an empty
        /// profile list.
        /// </summary>
        private void Fill(Teldera.Plugin.DataSource.PelotonWellView.ConnectionParameters connectionParameters, bool useUdlDatabase)
        {
            System.Collections.Generic.IList<Teldera.Plugin.DataSource.PelotonWellView.UdlProfile> profiles = new System.Collections.Generic.List<Teldera.Plugin.DataSource.PelotonWellView.UdlProfile>();
            if (useUdlDatabase)
            {
                // An empty UdlFilename skips the query, and SetProfiles receives the empty list.
                if (connectionParameters.UdlFilename.Length > 0)
                {
                    try
                    {
                        // On an exception, profiles keeps its empty list, so the dialog shows no
                        // profiles instead of failing.
                        profiles = Teldera.Plugin.DataSource.PelotonWellView.WellViewDatabaseUtility.GetProfiles(connectionParameters);
                    }
                    catch (System.Exception ex)
                    {
                        Teldera.Plugin.DataSource.PelotonWellView.ConfigurationController.log.Error("Cannot load profiles due to : ", ex);
                    }
                }

                this.configurationDialog.SetProfiles(profiles);
                return;
            }

            // Unlike the quiet branch, this path runs the query on a background thread behind a
            // wait dialog and tells the user about failures.
            if (connectionParameters.UdlFilename.Length > 0)
            {
                Teldera.UI.Controls.WaitDialog waitDialog = new Teldera.UI.Controls.WaitDialog(Teldera.Plugin.DataSource.PelotonWellView.Resources.WindowNameText, Teldera.Plugin.DataSource.PelotonWellView.Resources.MsgUdlConnect);
                waitDialog.BackgroundThread += delegate (System.Object sender, System.EventArgs args)
                {
                    try
                    {
                        profiles = Teldera.Plugin.DataSource.PelotonWellView.WellViewDatabaseUtility.GetProfiles(connectionParameters);
                    }
                    catch (System.Exception ex)
                    {
                        Teldera.Plugin.DataSource.PelotonWellView.ConfigurationController.log.Error("Cannot load profiles due to : ", ex);
                        // The message box is marshalled through Invoke to the wait dialog's UI
                        // thread, because the catch runs on the background thread.
                        waitDialog.Invoke(new System.Threading.ThreadStart(delegate
                        {
                            System.Windows.Forms.MessageBox.Show(waitDialog, Teldera.Plugin.DataSource.PelotonWellView.Resources.WarningMsgUdlFile, Teldera.Plugin.DataSource.PelotonWellView.Resources.WindowNameText);
                        }));
                    }

                    // Placed after the try/catch so the wait dialog closes, and ShowDialog
                    // returns, whether or not loading failed.
                    waitDialog.Close();
                };
                // Owned by the configuration dialog because this path runs only while that dialog
                // is open.
                waitDialog.ShowDialog(this.configurationDialog);
            }

            this.configurationDialog.SetProfiles(profiles);
        }

        /// <summary>
        /// Fires when the dialog reports UDL parameter changes. Profiles are reloaded from the
        /// dialog's current parameters, not the saved ones.
        /// </summary>
        private void OnUdlDatabaseParametersChanged(System.Object source, System.EventArgs e)
        {
            this.Fill(this.configurationDialog.ConfigurationProperties.ConnectionParameters, useUdlDatabase: false);
        }
    }
}
