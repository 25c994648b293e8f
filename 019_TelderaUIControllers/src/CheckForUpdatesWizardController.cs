/*
 * Starts an update check from the sidebar menu on a new background thread, calling the supplied
 * UpdateController with true. A click is ignored, not queued, while that controller reports its
 * updater as running.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Framework;
using Teldera.Updater;

namespace Teldera.UI.Controllers
{
    public class CheckForUpdatesWizardController : BaseController
    {
        public const string NAME = "CheckForUpdatesWizardController";

        private static readonly string[] DEPENDENCIES = new string[] { };

        private readonly UpdateController updateController;

        public CheckForUpdatesWizardController(UpdateController updateController)
            : base(NAME, DEPENDENCIES)
        {
            this.updateController = updateController;
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            this.View.Sidebar.MenuItems.CheckUpdatesToolStripMenuItem.Click += this.CheckUpdatesToolStripMenuItem_Click;
        }

        private void CheckUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.updateController.IsUpdaterRunning == false)
            {
                // The check runs on a new thread so the UI thread is not blocked. The thread
                // object is not kept, so nothing here waits for the check or stops it.
                new System.Threading.Thread(this.CheckForUpdateInBackground).Start();
            }
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                this.View.Sidebar.MenuItems.CheckUpdatesToolStripMenuItem.Click -= this.CheckUpdatesToolStripMenuItem_Click;
            }
            base.Dispose();
        }

        /// <summary>
        /// This is the thread's entry point; it only forwards to the update controller.
        /// </summary>
        void CheckForUpdateInBackground()
        {
            this.updateController.CheckForUpdate(true);
        }
    }
}
