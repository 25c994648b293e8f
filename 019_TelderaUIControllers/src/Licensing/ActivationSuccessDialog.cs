/*
 * Confirms a finished activation. ActivationDialog shows it modally once ActivateOnline returns
 * true, and closes itself only after this dialog is dismissed. The constructor builds the designer
 * layout first and then replaces the placeholder texts with the module name, so
 * InitializeComponent must run before those assignments.
 */
using System.Windows.Forms;

namespace Teldera.UI.Controllers.Licensing
{
	/// <summary>
	/// This dialog is shown as confirmation after license activation succeeds.
	/// </summary>
	public class ActivationSuccessDialog : Form
	{
		/// <summary>
		/// Designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// OK carries DialogResult.Cancel and is also the form's CancelButton, so clicking it or
		/// pressing Escape closes the dialog with Cancel.
		/// </summary>
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.LinkLabel contactUsLink;
		private System.Windows.Forms.Label contactUsOnLabel;
		private System.Windows.Forms.Label activationDoneLabel;
		private System.Windows.Forms.Label congratsLabel;

		/// <summary>
		/// Initialize the ActivationSuccessDialog with corresponding parameters.
		/// </summary>
		/// <param name="moduleName">Display name of the license.</param>
		/// <param name="isTrial">Whether the license is a trial license or not.</param>
		public ActivationSuccessDialog(string moduleName, bool isTrial)
		{
			InitializeComponent();

			Icon = Resources.GeneralResources.Teldera;

			congratsLabel.Image  = Resources.GeneralResources.Accept;
			// Uses the same title format as ActivationDialog: "Search" with isTrial true gives
			// "Search Trial Activation Code", and with false gives "Search Activation Code".
			Text                 = string.Format("{0} {1}Activation Code", moduleName, isTrial ? "Trial " : string.Empty);
			activationDoneLabel.Text = string.Format("{0} has been successfully activated.", moduleName);
		}

		/// <summary>
		/// Designer generated method.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer generated method.
		/// </summary>
		private void InitializeComponent()
		{
			okButton             = new System.Windows.Forms.Button();
			contactUsLink        = new System.Windows.Forms.LinkLabel();
			contactUsOnLabel     = new System.Windows.Forms.Label();
			activationDoneLabel  = new System.Windows.Forms.Label();
			congratsLabel        = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// okButton
			// 
			okButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
			okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			okButton.Location = new System.Drawing.Point(155, 194);
			okButton.Name     = "okButton";
			okButton.Size     = new System.Drawing.Size(122, 23);
			okButton.TabIndex   = 12;
			okButton.Text       = "OK";
			okButton.UseVisualStyleBackColor = true;
			// 
			// contactUsLink
			// 
			contactUsLink.Anchor     = System.Windows.Forms.AnchorStyles.Top;
			contactUsLink.AutoSize     = true;
			contactUsLink.Location     = new System.Drawing.Point(177, 167);
			contactUsLink.Name         = "contactUsLink";
			contactUsLink.Size         = new System.Drawing.Size(84, 13);
			contactUsLink.TabIndex     = 11;
			contactUsLink.TabStop      = true;
			contactUsLink.Text         = "Purchase Here";
			// 
			// contactUsOnLabel
			// 
			contactUsOnLabel.Anchor    = System.Windows.Forms.AnchorStyles.Top;
			contactUsOnLabel.AutoSize = true;
			contactUsOnLabel.Location = new System.Drawing.Point(189, 147);
			contactUsOnLabel.Name     = "contactUsOnLabel";
			contactUsOnLabel.Size     = new System.Drawing.Size(62, 13);
			contactUsOnLabel.TabIndex = 10;
			contactUsOnLabel.Text     = "Don\'t have a key?";
			// 
			// activationDoneLabel
			// 
			activationDoneLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			activationDoneLabel.Location = new System.Drawing.Point(1, 102);
			activationDoneLabel.Name     = "activationDoneLabel";
			activationDoneLabel.Size     = new System.Drawing.Size(438, 13);
			activationDoneLabel.TabIndex    = 13;
			activationDoneLabel.Text        = "activation_done_label Text";
			activationDoneLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// congratsLabel
			// 
			congratsLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			congratsLabel.Location = new System.Drawing.Point(162, 43);
			congratsLabel.Name     = "congratsLabel";
			congratsLabel.Size     = new System.Drawing.Size(107, 32);
			congratsLabel.TabIndex = 14;
			congratsLabel.Text     = "Congratulations!";
			congratsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// LicenseActivationSuccessDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton  = okButton;
			this.ClientSize    = new System.Drawing.Size(439, 225);
			this.Controls.Add(this.congratsLabel);
			this.Controls.Add(this.activationDoneLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.contactUsLink);
			this.Controls.Add(this.contactUsOnLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox      = false;
			this.Name           = "LicenseActivationSuccessDialog";
			this.StartPosition  = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text           = "Activation";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
