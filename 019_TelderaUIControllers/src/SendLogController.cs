/*
 * Handles the Send log menu item: it zips the user's log folder into the temporary folder, tells
 * the user where the zip is and opens a file manager on it. The static collector can also be
 * called on its own with any pair of folders. Any failure while collecting is caught in the click
 * handler, logged and shown to the user. The handler is attached in Init and detached in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using log4net;
using Teldera.UI.Framework;
using Teldera.Utility;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Help > Send log: collects the files of the user's log folder into one zip file in the
    /// temporary folder and shows that file, so that the user can send it.
    /// </summary>
    public class SendLogController : BaseController
    {
        public const string NAME = "SendLogController";

        /// <summary>
        /// Subfolder of the temporary folder that receives the zip files.
        /// </summary>
        private const string TEMP_FOLDER_NAME = "logs";

        private static readonly string[] DEPENDENCIES = new string[] { };

        private static readonly ILog LOG = LogManager.GetLogger(typeof(SendLogController));

        public SendLogController() : base(NAME, DEPENDENCIES)
        {
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            // Init must run first, because the menu item is reached through the View it sets.
            base.Init(model, view, controllers);
            this.View.Sidebar.MenuItems.SendLogToolStripMenuItem.Click += this.SendLogToolStripMenuItem_Click;
        }

        public override void Dispose()
        {
            // Detaches only on the first Dispose, so repeated calls do not touch the view again.
            if (!this.Disposed)
            {
                this.View.Sidebar.MenuItems.SendLogToolStripMenuItem.Click -= this.SendLogToolStripMenuItem_Click;
            }

            base.Dispose();
        }

        /// <summary>
        /// Writes every file of the log folder into a new zip file in the given folder and
        /// returns its path. Log files still open for writing are read as they stand.
        /// </summary>
        public static string CollectLogs(string logsFolder, string targetFolder)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(logsFolder, "logsFolder");
            ArgumentValidator.ValidateNotNullAndEmpty(targetFolder, "targetFolder");

            // Creates the target folder if needed; an existing folder is left as it is.
            Directory.CreateDirectory(targetFolder);
            // The name carries the time to the second; FileMode.Create replaces an existing file
            // of the same name.
            string zipPath = Path.Combine(targetFolder, string.Format("TelderaLogs_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now));

            // The archive is disposed before the file stream, so the zip is complete when the path
            // is returned.
            using (FileStream zipStream = new FileStream(zipPath, FileMode.Create, FileAccess.Write))
            using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                // A missing log folder still yields a valid, empty zip.
                if (Directory.Exists(logsFolder))
                {
                    // Only files directly in the folder are taken; subfolders are skipped.
                    foreach (string logFile in Directory.GetFiles(logsFolder))
                    {
                        ZipArchiveEntry entry = archive.CreateEntry(Path.GetFileName(logFile));
                        // The share flags let files the logger still holds open for writing, or
                        // may delete, be read.
                        using (Stream source = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (Stream target = entry.Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }
            }

            return zipPath;
        }

        private void SendLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from collecting, including those about the folder arguments, reach
                // the outer catch below.
                string zipPath = CollectLogs(ApplicationPaths.UserLogsFolder, FileUtility.GetTempFolder(TEMP_FOLDER_NAME));
                LOG.InfoFormat("Logs collected in {0}", zipPath);

                MessageBox.Show(this.View.Sidebar,
                    string.Format("The log files have been collected in{0}{1}{0}Please send this file to support.", Environment.NewLine, zipPath),
                    "Send log", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // A failure to open the file manager is only logged as a warning, since the user
                // has already been told the path.
                try
                {
                    FileUtility.ShowInExplorer(zipPath);
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    LOG.Warn("No file manager to show the collected logs in.", exception);
                }
            }
            catch (Exception exception)
            {
                // The error is logged with its stack and its message is shown to the user.
                LOG.Error("Failed to collect the log files.", exception);
                MessageBox.Show(this.View.Sidebar, "The log files could not be collected: " + exception.Message,
                    "Send log", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
