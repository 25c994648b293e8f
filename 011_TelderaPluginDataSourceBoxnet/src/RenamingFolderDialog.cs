/*
 * Renames a folder through the crawler behind a small modal wait box and returns the folder, or
 * null when the rename reports failure or throws. ShowDialogAndRenameFolder blocks user closing,
 * starts a one-shot timer and shows the box. The timer callback hops to the owner form's thread
 * and runs the rename. In every outcome it then re-enables closing and closes the box, so
 * ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Controls.Custom;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class RenamingFolderDialog : Form
    {
        #region Private Fields
        private Label _messageLabel;
        private bool _messageLbl = true;
        private Form _ownerForm;
        private System.Threading.Timer _timer;
        /// <summary>
        /// Not readonly because a failed rename replaces it with null, which is what the show
        /// method returns.
        /// </summary>
        private BoxnetFolder folder;
        private readonly string newName;
        private readonly Crawler crawler;
        private System.ComponentModel.IContainer components;
        #endregion

        #region Public Methods
        public RenamingFolderDialog(BoxnetFolder folder, string folderName, Crawler crawler)
        {
            this.InitializeComponent();
            this.folder = folder;
            this.newName = folderName;
            this.crawler = crawler;
            
            // Cancels user or unspecified closes while the rename is running, so the box stays up
            // until the callback closes it.
            FormClosing += delegate(object sender, FormClosingEventArgs e)
                {
                    if (e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing)
                    {
                        if (_messageLbl == false)
                        {
                            e.Cancel = true;
                        }
                    }
                };
        }

        public BoxnetFolder ShowDialogAndRenameFolder(IWin32Window owner)
        {
            this._messageLbl = false;
            this._ownerForm = owner as Form;

            // Fires once, about 100 ms later; period 0 disables repeats.
            _timer = new System.Threading.Timer(timer_Callback, null, 100, 0);
            ShowDialog(owner);

            return this.folder;
        }
        #endregion

        #region Private Methods

        private void timer_Callback(object e)
        {
            if (_ownerForm.InvokeRequired)
            {
                // BeginInvoke queues this call on the owner's thread without waiting for it to
                // run.
                _ownerForm.BeginInvoke(new System.Threading.ParameterizedThreadStart(timer_Callback), e);
                return;
            }

            if (_timer != null)
            {
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _timer.Dispose();
                _timer = null;
            }

            try
            {
                bool isFolderRenamed = this.crawler.RenameFolder(this.folder, this.newName);
                if (!isFolderRenamed)
                {
                    this.folder = null;
                }
            }
            catch (Exception)
            {
                this.folder = null;
            }
            finally
            {
                // Done in finally so the box closes after any outcome; Close reports UserClosing,
                // so without the flag the handler above would cancel it.
                _messageLbl = true;
                Close();
            }
        }
        #endregion

        #region Protected Method
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region IntializeComponents
        private void InitializeComponent()
        {
            this._messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this._messageLabel.AutoSize = true;
            this._messageLabel.Location = new System.Drawing.Point(6, 9);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(152, 13);
            this._messageLabel.TabIndex = 0;
            this._messageLabel.Text = "Renaming folder. Please wait...";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(164, 31);
            this.Controls.Add(this._messageLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "renamingFolderDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Teldera";
            this.TopMost = true;

            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
