/*
 * Shows a small window that starts the download of a file being opened once it is visible. It
 * moves a progress bar as events arrive, marshalling each onto the UI thread, and closes when the
 * download completes, whatever the outcome. The events are unhooked on close, but the downloadable
 * is not disposed here, so whoever created it stays responsible for it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Starts the download of a file that is being opened when shown, with its name and a progress bar. Cancel
    /// cancels the download; the form closes itself when the download ends.
    /// </summary>
    public class OpenFileProgressForm : Form
    {
        private readonly IDownloadable downloadable;
        private Label fileNameLabel;
        private ProgressBar progressBar;
        private Button cancelButton;

        public OpenFileProgressForm(IDownloadable downloadable, string fileName)
        {
            ArgumentValidator.ValidateNotNull(downloadable, "downloadable");

            // The controls must exist before the label text is written.
            InitializeComponent();
            this.downloadable = downloadable;
            this.fileNameLabel.Text = string.Format("Opening {0}...", fileName);

            // Hooked before Start runs in OnShown, so no event is missed.
            this.downloadable.DownloadProgressChanged += this.Downloadable_DownloadProgressChanged;
            this.downloadable.DownloadCompleted += this.Downloadable_DownloadCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.downloadable.Start();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            this.downloadable.DownloadProgressChanged -= this.Downloadable_DownloadProgressChanged;
            this.downloadable.DownloadCompleted -= this.Downloadable_DownloadCompleted;
            base.OnFormClosed(e);
        }

        private void Downloadable_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<DownloadProgressChangedEventArgs>(this.Downloadable_DownloadProgressChanged), sender, e);
                return;
            }

            // Clamped to the bar's own Minimum and Maximum (0 and 100): 130 shows as 100.
            this.progressBar.Value = Math.Max(this.progressBar.Minimum, Math.Min(this.progressBar.Maximum, e.ProgressPercentage));
        }

        private void Downloadable_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // Events from another thread are re-posted to the UI thread with BeginInvoke.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<DownloadCompletedEventArgs>(this.Downloadable_DownloadCompleted), sender, e);
                return;
            }

            // Closes on success, error and cancel alike; the completion arguments are not examined
            // here.
            this.Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Disabling the button stops a second Cancel call; the form closes only when the
            // completion event arrives.
            this.cancelButton.Enabled = false;
            this.downloadable.Cancel();
        }

        private void InitializeComponent()
        {
            this.fileNameLabel = new Label();
            this.progressBar = new ProgressBar();
            this.cancelButton = new Button();
            this.SuspendLayout();

            this.fileNameLabel.AutoEllipsis = true;
            this.fileNameLabel.Location = new Point(12, 12);
            this.fileNameLabel.Size = new Size(300, 18);

            this.progressBar.Location = new Point(12, 36);
            this.progressBar.Size = new Size(300, 18);
            this.progressBar.Minimum = 0;
            this.progressBar.Maximum = 100;

            this.cancelButton.Location = new Point(237, 62);
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += this.CancelButton_Click;

            this.ClientSize = new Size(324, 95);
            this.Controls.Add(this.fileNameLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Opening file";
            this.ResumeLayout(false);
        }
    }
}
