using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// In order to move or copy item quickly, we make use of server's API directly, this class 
    /// is a dialog which will be opened when moving or copying is in process. Because this dialog 
    /// is not modeless dialog, there is no reason to answer the closing event.
    /// </summary>
    public class MoveCopyFilesWaitDialog : Form
    {
        /// <summary>
        /// Timer to do the task.
        /// </summary>
        private System.Threading.Timer _timer = null;

        /// <summary>
        /// The flag indicating if the task is finish.
        /// </summary>
        private bool _hasFinished = true;

        /// <summary>
        /// The files that will be operated.
        /// </summary>
        private readonly IList<Item> _files;

        /// <summary>
        /// The destination folder.
        /// </summary>
        private readonly BoxnetFolder _destinationFolder;

        /// <summary>
        /// The crawler.
        /// </summary>
        private readonly Crawler _crawler;

        /// <summary>
        /// The operation type.
        /// </summary>
        private readonly CutCopyType _operationType;

        /// <summary>
        /// The ids of the files that have been copied or moved.
        /// </summary>
        private IList<string> _unsentIds;

        /// <summary>
        /// Parent.
        /// </summary>
        private Form _parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveCopyFilesWaitDialog"/> class.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <param name="crawler">The crawler.</param>
        /// <param name="operationType">Type of the operation.</param>
        public MoveCopyFilesWaitDialog(IList<Item> files, BoxnetFolder destinationFolder, Crawler crawler, CutCopyType operationType)
        {
            this.InitializeComponent();
            _files = files;
            _destinationFolder = destinationFolder;
            _crawler = crawler;
            _operationType = operationType;
            if (operationType == CutCopyType.Copy)
            {
                _msgLabel.Text = "Please wait while the file(s) is (are) being copied...";
            }
            else if (operationType == CutCopyType.Cut)
            {
                _msgLabel.Text = "Please wait while the file(s) is (are) being moved...";
            }

            this.FormClosing += (object sender, FormClosingEventArgs e) =>
                {
                    // Blocks user-initiated closes until the work finishes; the worker's own Close
                    // runs after _hasFinished is set.
                    if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
                    {
                        if (!_hasFinished)
                        {
                            e.Cancel = true;
                        }
                    }
                };
        }

        /// <summary>
        /// Shows the dialog and CopyOrMove files.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>Ids that are copied or moved.</returns>
        public IList<string> ShowDialogAndCopyOrMoveFiles(IWin32Window owner)
        {
            //
            // In the following, before we start the worker thread, we first update the status, because \
            // ShowDialog() will block current thread, so the status change must be arranged before the \
            // following call.
            // If we will Close the form in the worker thread, because the worker thread is from the \
            // timer thread pool, so it is different from the UI thread, if we close the form in the worker thread \
            // the application will throw exception.
            //
            _hasFinished = false;
            // The owner must be a Form, because DoOperation marshals onto its UI thread through
            // it.
            _parent = owner as Form;
            _unsentIds = new List<string>();
            // A one-shot timer starts the work 100 ms later, after ShowDialog has begun its modal
            // loop.
            _timer = new System.Threading.Timer(new TimerCallback(DoOperation), null, 100, 0);
            ShowDialog(owner);
            return _unsentIds;
        }

        /// <summary>
        /// Does the operation.
        /// </summary>
        /// <param name="state">The state.</param>
        private void DoOperation(object state)
        {
            // The timer callback runs on a pool thread, so the work is re-invoked on the owner's
            // UI thread, where the form can be closed.
            if (_parent.InvokeRequired)
            {
                _parent.Invoke(new ParameterizedThreadStart(DoOperation), state);
            }
            else
            {
                // Stops and disposes the one-shot timer so the callback never runs a second time.
                if (_timer != null)
                {
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _timer.Dispose();
                    _timer = null;
                }

                if (_files.Count > 0)
                {
                    foreach (Item file in _files)
                    {
                        // Files that are already in the destination folder are skipped.
                        if (Helper.GetParentFolderId(file) != _destinationFolder.Id)
                        {
                            try
                            {
                                if (_operationType == CutCopyType.Copy)
                                {
                                    _crawler.CopyFile(new BoxnetFile { Id = long.Parse(file.Id) }, _destinationFolder);
                                    // Ids are recorded only after the call returns; a file whose
                                    // operation throws is not added.
                                    _unsentIds.Add(file.Id);
                                }
                                else if (_operationType == CutCopyType.Cut)
                                {
                                    _crawler.MoveFile(new BoxnetFile { Id = long.Parse(file.Id) }, _destinationFolder);
                                    _unsentIds.Add(file.Id);
                                }
                            }
                            catch
                            {
                            }
                        } 
                    }
                    // Refreshes the destination once after all files, only when the list is not
                    // empty.
                    _crawler.RefreshFolder(_destinationFolder.Id);
                }

                // Must be set before Close, otherwise the FormClosing handler could cancel the
                // close.
                _hasFinished = true;
                this.Close();
            }
        }

        #region Boilerplate Generated Code
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }



        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this._msgLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _msgLabel
            // 
            this._msgLabel.AutoSize = true;
            this._msgLabel.Location = new System.Drawing.Point(12, 8);
            this._msgLabel.Name = "_msgLabel";
            this._msgLabel.Size = new System.Drawing.Size(131, 13);
            this._msgLabel.TabIndex = 0;
            this._msgLabel.Text = "Please wait while the file(s) is (are) being moved...";
            // 
            // MoveCopyFilesWaitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(153, 30);
            this.Controls.Add(this._msgLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MoveCopyFilesWaitDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please wait...";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        private System.Windows.Forms.Label _msgLabel;
        private System.ComponentModel.IContainer components = null;
    }
}
