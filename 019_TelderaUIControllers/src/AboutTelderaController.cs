/*
 * Shows the about dialog from the sidebar menu, filled with the branch name read from a build
 * config file beside the executable, the executing assembly's version, and a licensee name kept in
 * the model's view settings. Init creates the single dialog, hooks the menu item and seeds the
 * licensee setting with an empty string. Dispose unhooks the handler and disposes the dialog, so
 * Init must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Teldera.UI.Framework;
using System.Windows.Forms;
using log4net;
using Teldera.Utility;
using System.Reflection;
using System.IO;
using Teldera.UI.Controls.Custom;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    public class AboutTelderaController : BaseController
    {
        public const string NAME = "AboutTelderaController";

        /// <summary>
        /// The view settings key of the licensee shown in the about box.
        /// </summary>
        public const string KEY_LICENSED_TO = "AboutTelderaController_LicensedTo";

        private static readonly string[] DEPENDENCIES = new string[] { };
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AboutTelderaController));

        /// <summary>
        /// Used to determine the build branch information
        /// </summary>
        private readonly string appConfigFilePath = string.Format(@"{0}\{1}", Application.StartupPath, BuildInfoController.RES_BUILD_CONFIG_FILE);

        private AboutTelderaDialog telderaInfo;

        public AboutTelderaController() : base(NAME, DEPENDENCIES)
        {

        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            // One dialog instance is reused for every click, and Dispose releases it.
            this.telderaInfo = new AboutTelderaDialog();

            this.View.Sidebar.MenuItems.AboutTelderaToolStripMenuItem.Click += this.AboutTelderaToolStripMenuItem_Click;

            // Seeding the key means the click handler's indexer read always finds an entry, even
            // when no licensee was ever stored.
            if (!this.Model.ViewSettings.ContainsKey(AboutTelderaController.KEY_LICENSED_TO))
            {
                this.Model.ViewSettings[AboutTelderaController.KEY_LICENSED_TO] = string.Empty;
            }
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                View.Sidebar.MenuItems.AboutTelderaToolStripMenuItem.Click -= this.AboutTelderaToolStripMenuItem_Click;

                this.telderaInfo.Dispose();
            }
            base.Dispose();
        }

        private void AboutTelderaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (File.Exists(this.appConfigFilePath))
                {
                    // The buffer holds 255 characters, and the same size is passed to the read, so
                    // a longer branch value is cut to fit.
                    StringBuilder versionBuilder = new StringBuilder(0xff);
                    NativeFunctions.GetPrivateProfileString("Version", "Branch", string.Empty, versionBuilder, 0xff, this.appConfigFilePath);
                    // An empty read, which is the default when the section or key is missing,
                    // leaves any earlier BranchInfo on the dialog as it was.
                    if (!string.IsNullOrEmpty(versionBuilder.ToString()))
                    {
                        this.telderaInfo.BranchInfo = versionBuilder.ToString();
                    }
                }

                this.telderaInfo.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception err)
            {
                // A failure is only logged, and the dialog still opens with whatever version text
                // it already had.
                LOG.Error("Failed to get the application version information.", err);
            }

            // The "as string" cast turns a non-string value into null, which is then shown as an
            // empty label.
            string licensedTo = this.Model.ViewSettings[KEY_LICENSED_TO] as string;
            if (StringUtility.IsNullOrEmpty(licensedTo))
            {
                this.telderaInfo.LicensedToLabel.Text = string.Empty;
            }
            else
            {
                this.telderaInfo.LicensedToLabel.Text = licensedTo;
            }

            // The dialog is modal and owned by the sidebar, so this handler does not return until
            // the dialog closes.
            telderaInfo.ShowDialog(this.View.Sidebar);
        }
    }
}
