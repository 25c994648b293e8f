/*
 * Shows a marquee dialog with no control box while other code runs the update on a worker thread.
 * OnShown starts a 200 ms UI timer and a thread that raises BackgroundThread. The thread sets
 * ProgressDone when the handlers return or throw. The timer polls that flag on the UI thread and
 * closes the dialog, so the volatile flag is the only state the two threads share.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Teldera.Updater
{
    /// <summary>
    /// Modal dialog shown while the update installer runs. When shown it raises BackgroundThread on
    /// a worker thread; the handler sets ProgressDone when it has finished, and the dialog closes.
    /// </summary>
    public class InstallProgressForm : Form
    {
        /// <summary>
        /// Volatile so each timer tick on the UI thread sees the worker thread's write.
        /// </summary>
        private volatile bool progressDone;
        private readonly System.Windows.Forms.Timer progressTimer = new System.Windows.Forms.Timer();

        public event EventHandler BackgroundThread;

        public InstallProgressForm()
        {
            InitializeComponent();
            // After the flag is set, the dialog closes on the next tick, at most about 200 ms
            // later.
            progressTimer.Interval = 200;
            progressTimer.Tick += ProgressTimerTick;
        }

        /// <summary>
        /// Set by the BackgroundThread handler when its work is over.
        /// </summary>
        public bool ProgressDone
        {
            get { return progressDone; }
            set { progressDone = value; }
        }

        protected virtual void OnBackgroundThread(EventArgs e)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot leave a null delegate.
            EventHandler handler = BackgroundThread;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // A Windows Forms timer ticks on the UI thread, so Close in the tick handler needs no
            // Invoke.
            progressTimer.Start();
            // A new Thread is a foreground thread by default, so the process stays alive until the
            // handlers return.
            Thread thread = new Thread(delegate()
            {
                try
                {
                    // Handlers run on this worker thread, not on the UI thread, and any exception
                    // they throw is discarded.
                    OnBackgroundThread(EventArgs.Empty);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // A handler that throws has not set the flag; the dialog must close anyway.
                    ProgressDone = true;
                }
            });
            thread.Start();
        }

        private void ProgressTimerTick(object sender, EventArgs e)
        {
            if (ProgressDone)
            {
                // Stopped before Close so no later tick calls Close on a closed form.
                progressTimer.Stop();
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                progressTimer.Dispose();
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
            this._msgLabel.Text = "Installing the Teldera update...";
            // 
            // _progressBar
            // 
            this._progressBar.Location = new System.Drawing.Point(12, 30);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(276, 18);
            this._progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // InstallProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 60);
            this.ControlBox = false;
            this.Controls.Add(this._msgLabel);
            this.Controls.Add(this._progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallProgressForm";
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
