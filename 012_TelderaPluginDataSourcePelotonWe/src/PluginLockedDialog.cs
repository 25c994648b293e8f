/*
 * A fixed-size modal form saying the plugin is not registered, with a Register button returning OK
 * (also the accept button) and a Cancel button returning Cancel. Callers read the DialogResult or
 * reach the buttons through RegisterBtn and CancelBtn.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class PluginLockedDialog : Form
	{
		private IContainer components = null;
		private Label messageLabel;
		private Button cancelButton;
		private Button registerButton;
		public PluginLockedDialog()
		{
			InitializeComponent();
		}

		public Button RegisterBtn
		{
			get
			{
				return registerButton;
			}
		}

		public Button CancelBtn
		{
			get
			{
				return cancelButton;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			this.messageLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.registerButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new System.Drawing.Point(12, 9);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(128, 13);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "This plugin is not registered.";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(118, 37);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(88, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// registerButton
			// 
			this.registerButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.registerButton.Location = new System.Drawing.Point(15, 37);
			this.registerButton.Name = "registerButton";
			this.registerButton.Size = new System.Drawing.Size(88, 23);
			this.registerButton.TabIndex = 2;
			this.registerButton.Text = "Register...";
			this.registerButton.UseVisualStyleBackColor = true;
			// 
			// PluginLockedDialog
			// 
			this.AcceptButton = this.registerButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(215, 74);
			this.Controls.Add(this.registerButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "PluginLockedDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Registration Dialog";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
