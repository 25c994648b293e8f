/*
 * A fixed dialog that only shows a rename "please wait" message under the plugin's source-name
 * title; the caller must show and close it.
 */
#region

using System.Windows.Forms;

#endregion

namespace Teldera.Plugin.DataSource.Boxnet.UI
{
	/// <summary>
	/// Renaming File Selection Dialog.
	/// </summary>
	public class RenamingFileDialog : Form
	{
		private System.ComponentModel.IContainer components;
		private Label labelMessage;

		public RenamingFileDialog()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.labelMessage = new Label();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.AutoSize = true;
			this.labelMessage.Location = new System.Drawing.Point(12, 9);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(139, 13);
			this.labelMessage.TabIndex = 1;
			this.labelMessage.Text = "Renaming file, please wait...";
			// 
			// RenamingFileDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(164, 31);
			this.Controls.Add(this.labelMessage);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "RenamingFileDialog";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = FilePluginController.FILESOURCE_NAME;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
