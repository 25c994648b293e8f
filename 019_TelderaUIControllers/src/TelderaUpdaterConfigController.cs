/*
 * Adds an "Updating" tab to the options dialog and moves the update settings between that tab and
 * the UpdateController. Init builds the tab once and hooks the dialog's VisibleChanged event. When
 * the dialog is shown, the handler copies CheckForUpdates and SilentUpdate into the controls. When
 * the dialog is hidden with an OK result, it copies them back and saves; any other result leaves
 * the controller unchanged.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Updater;

using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    public class TelderaUpdaterConfigController : BaseController
    {
        // Data members
        private System.Windows.Forms.TabPage _tabPage;
        private ColoredCheckBox _checkForUpdatesCheckBox;
        private RadioButton radio_silentupdate;
        private RadioButton radio_silentupdateoff;
        private GroupBox silentupdate_box;
        private UpdateController _updateController;

        // Constructor
        public TelderaUpdaterConfigController(UpdateController updateController)
            : base("TelderaUpdaterConfigController",
                   VALROLIA_CONTROLLERS)
        {
            _updateController = updateController;
        }

        // Handlers
        private void OptionsDialogVisibleChanged(object sender, EventArgs e)
        {
            // Only the options dialog is subscribed, so the sender is always that dialog.
            OptionsDialog optionsDialog = sender as OptionsDialog;

            if (optionsDialog.Visible)
            {
                _checkForUpdatesCheckBox.Checked = _updateController.CheckForUpdates;
                radio_silentupdate.Checked = _updateController.SilentUpdate;
                // Both radios sit in the same group box, so WinForms lets only one of them be
                // checked; setting both here keeps the pair in step with SilentUpdate.
                radio_silentupdateoff.Checked = !_updateController.SilentUpdate;
            }
            else
            {
                if (optionsDialog.DialogResult == DialogResult.OK)
                {
                    _updateController.CheckForUpdates = _checkForUpdatesCheckBox.Checked;
                    // Only the silent radio's state is stored; the prompt radio is always its
                    // complement.
                    _updateController.SilentUpdate = radio_silentupdate.Checked;
                    _updateController.Save();
                }
            }
        }

        // Inherited Members

        private static readonly string[] VALROLIA_CONTROLLERS =
            new string[]
            {
            };

        /// <summary>
        /// Needs no other controllers, but the view's options dialog and its tab control must
        /// already exist.
        /// </summary>
        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            // Find the controllers
            base.Init(model, view, controllers);

            // Add to the options dialog
            base.View.OptionsDialog.VisibleChanged += new EventHandler(OptionsDialogVisibleChanged);

            InitUi();
        }

        // Helpers
        private void InitUi()
        {
            // Initialize the tab
            _tabPage = new TabPage();
            _tabPage.SuspendLayout();
            // The tab is added before its controls are built; SuspendLayout holds layout until
            // ResumeLayout at the end.
            base.View.OptionsDialog.TabControl.TabPages.Add(_tabPage);
            _tabPage.Padding = new Padding(5);
            _tabPage.Text = "Updating";
            _tabPage.UseVisualStyleBackColor = true;

            _checkForUpdatesCheckBox = new ColoredCheckBox();
            _checkForUpdatesCheckBox.Text = "Check for updates to Teldera on startup";
            _checkForUpdatesCheckBox.UseVisualStyleBackColor = true;

            _checkForUpdatesCheckBox.Location = new System.Drawing.Point(5, 10);
            _checkForUpdatesCheckBox.AutoSize = true;

            // The startup choices can be edited only while update checking is on. This handler
            // also runs when OptionsDialogVisibleChanged changes the stored value, so the group's
            // enabled state follows the loaded setting.
            _checkForUpdatesCheckBox.CheckedChanged += delegate(object sender, EventArgs e)
            {
                silentupdate_box.Enabled = _checkForUpdatesCheckBox.Checked;
            };


            radio_silentupdate = new RadioButton();
            radio_silentupdate.Text = "Silent Update (no dialog)";
            radio_silentupdate.UseVisualStyleBackColor = true;

            // The radio positions are relative to the group box, not to the tab.
            radio_silentupdate.Location = new System.Drawing.Point(5, 20);
            radio_silentupdate.AutoSize = true;


            radio_silentupdateoff = new RadioButton();
            radio_silentupdateoff.Text = "Prompt User Before Updating";
            radio_silentupdateoff.UseVisualStyleBackColor = true;

            radio_silentupdateoff.Location = new System.Drawing.Point(5, 43);
            radio_silentupdateoff.AutoSize = true;

            silentupdate_box = new GroupBox();
            silentupdate_box.Location = new System.Drawing.Point(5, 35);
            silentupdate_box.Text = ("On Startup, Then:");
            silentupdate_box.AutoSize = true;
            silentupdate_box.Enabled = _checkForUpdatesCheckBox.Checked;
            // The height reaches the lower radio's bottom edge (its Y of 43 plus its height) and
            // the width is that radio's width plus 5; AutoSize may then enlarge the box to fit its
            // contents.
            silentupdate_box.Size = new System.Drawing.Size(5+radio_silentupdateoff.Width, radio_silentupdateoff.Bottom);
            silentupdate_box.Controls.Add(radio_silentupdate);
            silentupdate_box.Controls.Add(radio_silentupdateoff);
            
            _tabPage.Controls.Add(_checkForUpdatesCheckBox);
            _tabPage.Controls.Add(silentupdate_box);



            _tabPage.ResumeLayout();
        }
    }
}
