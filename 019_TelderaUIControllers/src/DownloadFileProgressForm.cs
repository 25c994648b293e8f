using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Runs one download when shown, with its progress and a Cancel button; closes when the
    /// download ends, telling the user when it failed.
    /// </summary>
    public class DownloadFileProgressForm : Form
    {
        private readonly IDownloadable _downloadable;
        private readonly DownloadInfo _info;
        private readonly ProgressBar _progressBar = new ProgressBar { Left = 12, Top = 36, Width = 336, Height = 20 };

        public DownloadFileProgressForm(IDownloadable downloadable, DownloadInfo info)
        {
            ArgumentValidator.ValidateNotNull(downloadable, "downloadable");
            ArgumentValidator.ValidateNotNull(info, "info");
            _downloadable = downloadable;
            _info = info;

            Text = "Downloading";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 100);
            var label = new Label { Left = 12, Top = 12, Width = 336, AutoEllipsis = true, Text = Path.GetFileName(info.FileName) };
            var cancel = new Button { Text = "Cancel", Left = 273, Top = 66, DialogResult = DialogResult.Cancel };
            cancel.Click += (sender, e) => _downloadable.Cancel();
            Controls.AddRange(new Control[] { label, _progressBar, cancel });
            CancelButton = cancel;

            _downloadable.DownloadProgressChanged += OnProgressChanged;
            _downloadable.DownloadCompleted += OnCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _downloadable.Start();
        }

        private void OnProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            BeginInvoke((MethodInvoker)(() => _progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage))));
        }

        private void OnCompleted(object sender, DownloadCompletedEventArgs e)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                if (e.Error != null && !e.Cancelled)
                {
                    MessageBox.Show(_info.Owner, string.Format("The file {0} could not be downloaded: {1}", _info.FileName, e.Error.Message),
                                    Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Close();
            });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _downloadable.DownloadProgressChanged -= OnProgressChanged;
            _downloadable.DownloadCompleted -= OnCompleted;
            _downloadable.Dispose();
            base.OnFormClosed(e);
        }
    }
}
