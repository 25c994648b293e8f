using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Small dialog showing a message while an operation runs. Once shown, it raises
    /// <see cref="BackgroundThread"/> on a worker thread and <see cref="ForegroundThread"/> on
    /// its own thread; the handlers close or hide it when the operation is over.
    /// </summary>
    public class WaitDialog : Form
    {
        private readonly Label _messageLabel = new Label();

        public WaitDialog()
        {
            SuspendLayout();
            _messageLabel.AutoSize = false;
            _messageLabel.Location = new Point(12, 9);
            _messageLabel.Size = new Size(197, 17);
            _messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _messageLabel.Text = "Please wait...";
            Controls.Add(_messageLabel);

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(221, 35);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Please wait";
            ResumeLayout(false);
        }

        public WaitDialog(string title, string message)
            : this()
        {
            Text = title;
            Message = message;
        }

        /// <summary>Raised on a worker thread once the dialog is shown.</summary>
        public event EventHandler BackgroundThread;

        /// <summary>Raised on the dialog's thread once the dialog is shown.</summary>
        public event EventHandler ForegroundThread;

        public string Message
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }

        /// <summary>Set by the handlers when the operation failed.</summary>
        public bool OperationFailed { get; set; }

        /// <summary>Closes the dialog; the handlers call it from the worker thread too.</summary>
        public new void Close()
        {
            if (InvokeRequired) BeginInvoke((MethodInvoker)delegate { base.Close(); }); else base.Close();
        }

        /// <summary>Hides the dialog, which ends ShowDialog; the handlers call it from the worker thread too.</summary>
        public new void Hide()
        {
            if (InvokeRequired) BeginInvoke((MethodInvoker)delegate { base.Hide(); }); else base.Hide();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            if (StartPosition == FormStartPosition.CenterParent && Owner == null)
            {
                CenterToScreen();
            }

            EventHandler background = BackgroundThread;
            if (background != null)
            {
                ThreadPool.QueueUserWorkItem(delegate { background(this, EventArgs.Empty); });
            }

            // handlers may be attached right after a non-modal Show, so they are read later
            BeginInvoke((MethodInvoker)delegate
            {
                if (ForegroundThread != null && !IsDisposed)
                {
                    ForegroundThread(this, EventArgs.Empty);
                }
            });
        }
    }
}
