/*
 * Adds a marquee progress bar and a Cancel button to the inherited WaitDialog, with the button's
 * click hiding the dialog. The constructor builds these controls, and Dispose releases the
 * components container when it is set before deferring to the base.
 */
namespace Teldera.UI.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A designable cancelable wait dialog.
    /// </summary>
    public class CancelableWaitDialog : WaitDialog
    {
        private IContainer components;
        private ProgressBar _progressBar;
        private Button _cancelButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="CancelableWaitDialog"/> class.
        /// </summary>
        public CancelableWaitDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wired to the Cancel button's Click event in InitializeComponent.
        /// </summary>
        private void HandleButton1Click(object sender, EventArgs e)
        {
            // Cancel only hides the form; it neither closes nor disposes it.
            Hide();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            // progress bar
            this._progressBar = new ProgressBar();

            // cancel button
            this._cancelButton = new Button();

            this.SuspendLayout();

            this._progressBar.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
            this._progressBar.Location = new Point(12, 29);
            this._progressBar.Name = "progressBar1";
            this._progressBar.Size = new Size(197, 19);
            this._progressBar.Style = ProgressBarStyle.Marquee;
            this._progressBar.TabIndex = 1;

            this._cancelButton.Anchor = AnchorStyles.None;
            this._cancelButton.Location = new Point(55, 54);
            this._cancelButton.Name = "button1";
            this._cancelButton.Size = new Size(102, 23);
            this._cancelButton.TabIndex = 2;
            this._cancelButton.Text = "&Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new EventHandler(HandleButton1Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(221, 83);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._progressBar);
            this.Name = "Test";
            this.Controls.SetChildIndex(this._progressBar, 0);
            this.Controls.SetChildIndex(this._cancelButton, 0);
            this.ResumeLayout(false);
        }
    }
}
