/*
 * Modal, always-on-top dialog that tells the user a file failed to upload and returns their choice
 * as a DialogResult: Yes for Try again, Cancel for Delete file, No for Leave file in place.
 */
using System.Windows.Forms;
using System.Drawing;

using Teldera.Utility;

namespace Teldera.UI.Controllers
{
	public class SyncFileUploadFailureDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button tryAgainButton;
		private System.Windows.Forms.Button deleteFileButton;
		private System.Windows.Forms.Button leaveFileInPlaceButton;

		public SyncFileUploadFailureDialog()
		{
			InitializeComponent();
		}

		public DialogResult ShowDialog(IWin32Window owner, string fileName, bool tryAgainEnabled)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(fileName, "fileName");

			messageLabel.Text = string.Format("The file \"{0}\" failed to upload. What would you like to do?", fileName);
			// Callers pass false when a retry is not possible, which leaves only the delete and
			// leave choices usable.
			tryAgainButton.Enabled = tryAgainEnabled;

			return ShowDialog(owner);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.tryAgainButton = new System.Windows.Forms.Button();
			this.deleteFileButton = new System.Windows.Forms.Button();
			this.leaveFileInPlaceButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.messageLabel.Location = new System.Drawing.Point(7, 22);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(334, 13);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "The file {0} failed to upload. What would you like to do?";
			this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tryAgainButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.tryAgainButton.Location = new System.Drawing.Point(12, 57);
			this.tryAgainButton.Name = "tryAgainButton";
			this.tryAgainButton.Size = new System.Drawing.Size(105, 23);
			this.tryAgainButton.TabIndex = 1;
			this.tryAgainButton.Text = "&Try again";
			this.tryAgainButton.UseVisualStyleBackColor = true;
			this.deleteFileButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.deleteFileButton.Location = new System.Drawing.Point(123, 57);
			this.deleteFileButton.Name = "deleteFileButton";
			this.deleteFileButton.Size = new System.Drawing.Size(104, 23);
			this.deleteFileButton.TabIndex = 2;
			this.deleteFileButton.Text = "Delete file";
			this.deleteFileButton.UseVisualStyleBackColor = true;
			this.leaveFileInPlaceButton.DialogResult = System.Windows.Forms.DialogResult.No;
			this.leaveFileInPlaceButton.Location = new System.Drawing.Point(233, 57);
			this.leaveFileInPlaceButton.Name = "leaveFileInPlaceButton";
			this.leaveFileInPlaceButton.Size = new System.Drawing.Size(108, 23);
			this.leaveFileInPlaceButton.TabIndex = 3;
			this.leaveFileInPlaceButton.Text = "Leave file in &place";
			this.leaveFileInPlaceButton.UseVisualStyleBackColor = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(353, 92);
			this.Controls.Add(this.leaveFileInPlaceButton);
			this.Controls.Add(this.deleteFileButton);
			this.Controls.Add(this.tryAgainButton);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SyncFileUploadFailureDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "File Upload Failed";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
	}
}
