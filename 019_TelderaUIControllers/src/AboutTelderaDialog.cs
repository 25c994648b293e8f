/*
 * Shows a fixed-size about box whose version and branch lines are filled in through properties
 * after construction. The licensee text is set by the caller through the exposed label.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The about box: product name, version, build branch and licensee.
    /// </summary>
    public class AboutTelderaDialog : Form
    {
        private Label productLabel;
        private Label versionLabel;
        private Label branchLabel;
        private Label licensedToCaptionLabel;
        private Label licensedToLabel;
        private Button okButton;

        /// <summary>
        /// Both start empty, so the getters never return null even before a setter runs.
        /// </summary>
        private string version = string.Empty;
        private string branchInfo = string.Empty;

        public AboutTelderaDialog()
        {
            InitializeComponent();
            Icon = GeneralResources.Teldera;
        }

        /// <summary>
        /// The version shown, e.g. "2.1.0".
        /// </summary>
        public string Version
        {
            get { return this.version; }
            set
            {
                // A null value is stored as empty, so "2.1.0" shows "Version 2.1.0" and null shows
                // "Version ".
                this.version = value ?? string.Empty;
                this.versionLabel.Text = "Version " + this.version;
            }
        }

        /// <summary>
        /// The branch the build was made from; empty for none.
        /// </summary>
        public string BranchInfo
        {
            get { return this.branchInfo; }
            set
            {
                this.branchInfo = value ?? string.Empty;
                // An empty branch clears the label instead of leaving a bare "Branch " caption.
                this.branchLabel.Text = this.branchInfo.Length > 0 ? "Branch " + this.branchInfo : string.Empty;
            }
        }

        /// <summary>
        /// The label showing who the product is licensed to.
        /// </summary>
        public Label LicensedToLabel
        {
            // Exposed so the caller writes the licensee's name directly into the label.
            get { return this.licensedToLabel; }
        }

        /// <summary>
        /// The OK button is both AcceptButton and CancelButton, so Enter and Esc both close the
        /// dialog with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.productLabel = new Label();
            this.versionLabel = new Label();
            this.branchLabel = new Label();
            this.licensedToCaptionLabel = new Label();
            this.licensedToLabel = new Label();
            this.okButton = new Button();
            this.SuspendLayout();

            this.productLabel.Font = new Font(SystemFonts.DefaultFont.FontFamily, 14F, FontStyle.Bold);
            this.productLabel.Location = new Point(12, 12);
            this.productLabel.Size = new Size(300, 28);
            this.productLabel.Text = "Teldera";

            this.versionLabel.Location = new Point(12, 48);
            this.versionLabel.Size = new Size(300, 18);

            this.branchLabel.Location = new Point(12, 68);
            this.branchLabel.Size = new Size(300, 18);

            this.licensedToCaptionLabel.Location = new Point(12, 96);
            this.licensedToCaptionLabel.Size = new Size(80, 18);
            this.licensedToCaptionLabel.Text = "Licensed to:";

            this.licensedToLabel.Location = new Point(96, 96);
            this.licensedToLabel.Size = new Size(216, 18);

            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(237, 128);
            this.okButton.Size = new Size(75, 23);
            this.okButton.Text = "OK";

            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.ClientSize = new Size(324, 163);
            this.Controls.Add(this.productLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.branchLabel);
            this.Controls.Add(this.licensedToCaptionLabel);
            this.Controls.Add(this.licensedToLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About Teldera";
            this.ResumeLayout(false);
        }
    }
}
