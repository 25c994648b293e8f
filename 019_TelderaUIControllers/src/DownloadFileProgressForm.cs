/*
 * Shows a small window that starts a download once it is visible and moves a progress bar as
 * progress events arrive, switching each event onto the UI thread first. The completion event
 * closes the window. If the download failed or was cancelled, it then tries to delete the target
 * file. Only a failure is reported to the owner window. The form owns the downloadable: it unhooks
 * the events and disposes it when it closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Starts a download when shown and follows its progress; Cancel stops it. A failed download is
    /// reported to the owner, a cancelled one leaves no partial file.
    /// </summary>
    public class DownloadFileProgressForm : Form
    {
        private readonly IDownloadable downloadable;
        private readonly DownloadInfo downloadInfo;
        /// <summary>
        /// Fixed bounds place the bar under the file-name label and the button at the bottom right
        /// of the 324 by 95 client area.
        /// </summary>
        private readonly ProgressBar progressBar = new ProgressBar { Location = new Point(12, 36), Size = new Size(300, 18) };
        private readonly Button cancelButton = new Button { Location = new Point(237, 62), Size = new Size(75, 23), Text = "Cancel" };

        public DownloadFileProgressForm(IDownloadable downloadable, DownloadInfo downloadInfo)
        {
            ArgumentValidator.ValidateNotNull(downloadable, "downloadable");
            ArgumentValidator.ValidateNotNull(downloadInfo, "downloadInfo");

            this.downloadable = downloadable;
            this.downloadInfo = downloadInfo;

            Controls.Add(new Label { AutoEllipsis = true, Location = new Point(12, 12), Size = new Size(300, 18),
                Text = string.Format("Downloading {0}...", Path.GetFileName(downloadInfo.FileName)) });
            Controls.Add(progressBar);
            Controls.Add(cancelButton);
            // The button is disabled so a second click cannot call Cancel again. The window stays
            // open until the completion event closes it.
            cancelButton.Click += delegate { cancelButton.Enabled = false; this.downloadable.Cancel(); };
            ClientSize = new Size(324, 95);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Downloading file";

            // Hooked in the constructor, before Start runs in OnShown, so no early progress or
            // completion event is lost.
            downloadable.DownloadProgressChanged += OnDownloadProgressChanged;
            downloadable.DownloadCompleted += OnDownloadCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Starting here rather than in the constructor means the window is already on screen
            // when the first progress arrives.
            downloadable.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unhooking before Dispose keeps late events from reaching a closed form.
            downloadable.DownloadProgressChanged -= OnDownloadProgressChanged;
            downloadable.DownloadCompleted -= OnDownloadCompleted;
            downloadable.Dispose();
            base.OnFormClosed(e);
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The events may arrive on another thread; BeginInvoke re-enters this handler on the
            // UI thread without blocking the sender.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<DownloadProgressChangedEventArgs>(OnDownloadProgressChanged), sender, e);
                return;
            }

            // Clamped to the bar's default 0 to 100 range: 120 shows as 100 and -5 as 0.
            progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
        }

        private void OnDownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<DownloadCompletedEventArgs>(OnDownloadCompleted), sender, e);
                return;
            }

            // Closing runs OnFormClosed, which disposes the downloadable before the file is
            // touched.
            Close();
            if (e.Error != null || e.Cancelled)
            {
                try
                {
                    // Any deletion error is ignored, for example when no file was created yet.
                    File.Delete(downloadInfo.FileName);
                }
                catch (Exception)
                {
                }
            }
            // A cancelled download ends silently; only an error produces a message, parented to
            // the owner window.
            if (e.Error != null)
            {
                MessageBox.Show(downloadInfo.Owner, string.Format("The file '{0}' could not be downloaded.{1}{2}",
                    Path.GetFileName(downloadInfo.FileName), Environment.NewLine, e.Error.Message),
                    "Download Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
