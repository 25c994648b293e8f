/*
 * Shows a small fixed, always-on-top wait box while a folder is moved, and returns the ids of
 * moved folders. ShowDialogAndCopyOrMoveFolders blocks user closing, starts a one-shot timer and
 * shows the box modally. The timer callback moves onto the owner form's thread and, for a Cut,
 * moves the folder through the crawler. It then lifts the close block and closes the box, which
 * ends ShowDialog and returns the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Controls.Custom;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class MoveCopyFolderWaitDialog : Form
    {
        #region Private Fields

        private Label _messageLabel;
        /// <summary>
        /// While false, waitDialog_FormClosing cancels closes from the user or with no given
        /// reason; it is cleared for the operation and set back just before the dialog closes
        /// itself.
        /// </summary>
        private bool _messageLbl = true;
        private Form _ownerForm;
        private System.Threading.Timer _timer;
        private readonly BoxnetFolder sourceFolder;
        private readonly BoxnetFolder targetFolder;
        private readonly Crawler crawler;
        private readonly CutCopyType opType;
        /// <summary>
        /// Created fresh on each show call; gets the source folder id only after a move completes.
        /// </summary>
        private IList<string> movedFolderIDs;
        private System.ComponentModel.IContainer components;

        #endregion

        #region Public Methods
        public MoveCopyFolderWaitDialog(BoxnetFolder sourceFolder, BoxnetFolder targetFolder, Crawler crawler, CutCopyType operationType)
        {
            this.InitializeComponent();
            this.sourceFolder = sourceFolder;
            this.targetFolder = targetFolder;
            this.crawler = crawler;
            this.opType = operationType;

            if (operationType == CutCopyType.Copy)
            {
                _messageLabel.Text = Resources.CopyingFolderWaitMessage;
            }
            else if (operationType == CutCopyType.Cut)
            {
                _messageLabel.Text = "Moving folder. Please wait...";
            }

            FormClosing += new FormClosingEventHandler(waitDialog_FormClosing);
        }
        
        public IList<string> ShowDialogAndCopyOrMoveFolders(IWin32Window owner)
        {
            this._messageLbl = false;
            this._ownerForm = owner as Form;
            this.movedFolderIDs = new List<string>();

            // Due time 100 with period 0 fires the callback once, about 100 ms later, while
            // ShowDialog below is blocking.
            _timer = new System.Threading.Timer(timer_Callback, null, 100, 0);
            ShowDialog(owner);

            return this.movedFolderIDs;
        }
        #endregion

        #region Private Methods

        private void timer_Callback(object e)
        {
            // Timer callbacks arrive on a pool thread; Invoke reruns this method on the owner
            // form's thread and waits for it.
            if (_ownerForm.InvokeRequired)
            {
                _ownerForm.Invoke(new System.Threading.ParameterizedThreadStart(timer_Callback), e);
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
                if (this.opType == CutCopyType.Cut)
                {
                    this.crawler.MoveFolder(this.sourceFolder, this.targetFolder);
                    // Reached only when MoveFolder returns without throwing, so a failed move
                    // leaves the list empty.
                    this.movedFolderIDs.Add(this.sourceFolder.Id.ToString());
                }
            }
            catch (Exception)
            {
            }
            // Must come before Close: Close reports UserClosing, so with the flag still false the
            // FormClosing handler would cancel it and ShowDialog would never return.
            this._messageLbl = true;
            Close();
        }

        private void waitDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.None || e.CloseReason == CloseReason.UserClosing)
            {
                if (_messageLbl == false)
                {
                    e.Cancel = true;
                }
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

        #region InitializeComponent
        private void InitializeComponent()
        {
            this._messageLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();

            this._messageLabel.AutoSize = true;
            this._messageLabel.Location = new System.Drawing.Point(12, 8);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(139, 13);
            this._messageLabel.TabIndex = 0;
            this._messageLabel.Text = "Moving folder. Please wait...";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(160, 30);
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
