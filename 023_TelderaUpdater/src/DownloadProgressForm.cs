/*
 * Downloads a single URL to a local file in a modal dialog that shows the percentage. OnShown
 * starts the WebClient's asynchronous download; its progress and completion events arrive on other
 * threads and are queued onto the form's thread with BeginInvoke. On completion an errored or
 * cancelled file is deleted, then the dialog closes. Closing for any reason cancels the transfer.
 * Close is declared with new, so only calls made through this type get the thread marshalling.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Teldera.Updater
{
    /// <summary>
    /// Modal dialog that downloads one file and shows the progress. It closes itself when the
    /// download ends; a failed or cancelled download leaves no file behind.
    /// </summary>
    public class DownloadProgressForm : Form
    {
        private readonly string url;
        private readonly string destinationFile;
        private readonly WebClient webClient = new WebClient();

        public DownloadProgressForm(string url, string destinationFile)
        {
            this.url = url;
            this.destinationFile = destinationFile;
            InitializeComponent();
            // Subscribed before OnShown starts the download, so no event can be missed.
            webClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClientDownloadFileCompleted;
        }

        /// <summary>
        /// Closes the dialog from any thread and stops a download in progress.
        /// </summary>
        public new void Close()
        {
            if (InvokeRequired)
            {
                // The queued call re-enters Close on the UI thread, where InvokeRequired is false.
                SendToForm(new MethodInvoker(Close));
                return;
            }
            base.Close();
        }

        private void SendToForm(Delegate method, params object[] args)
        {
            try
            {
                // BeginInvoke does not wait, so the WebClient's thread is never blocked on the UI
                // thread.
                BeginInvoke(method, args);
            }
            catch (InvalidOperationException)
            {
                // The form is already closed.
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Started off the UI thread, so that the WebClient events do not go through a
            // synchronization context captured here (under Mono only the first UI thread's works);
            // they are sent to this form below.
            ThreadPool.QueueUserWorkItem(delegate { webClient.DownloadFileAsync(new Uri(url), destinationFile); });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // When a transfer is still running, cancelling makes the completed event report
            // Cancelled, which deletes the partial file.
            webClient.CancelAsync();
            base.OnFormClosing(e);
        }

        private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                SendToForm(new DownloadProgressChangedEventHandler(WebClientDownloadProgressChanged), sender, e);
                return;
            }
            // Clamped to 0–100, the bar's default Minimum and Maximum; a value outside that range
            // would make the setter throw ArgumentOutOfRangeException.
            _progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
        }

        private void WebClientDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                try
                {
                    // Deletion errors are swallowed so the dialog still closes.
                    File.Delete(destinationFile);
                }
                catch { }
            }
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                webClient.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._msgLabel = new System.Windows.Forms.Label();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // _msgLabel
            // 
            this._msgLabel.AutoSize = true;
            this._msgLabel.Location = new System.Drawing.Point(12, 9);
            this._msgLabel.Name = "_msgLabel";
            this._msgLabel.Text = "Downloading the Teldera update...";
            // 
            // _progressBar
            // 
            this._progressBar.Location = new System.Drawing.Point(12, 30);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(276, 18);
            // 
            // DownloadProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 60);
            this.Controls.Add(this._msgLabel);
            this.Controls.Add(this._progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadProgressForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Teldera Update";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label _msgLabel;
        private System.Windows.Forms.ProgressBar _progressBar;
    }
}
