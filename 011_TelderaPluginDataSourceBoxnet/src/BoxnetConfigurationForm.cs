/*
 * A dialog with an authentication group (a status label and an authenticate button) plus OK and
 * Cancel buttons. It has no authentication logic of its own. Its getters expose the label and
 * buttons so outside code can attach handlers and change the status text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.Plugin.DataSource.Boxnet
{
	public class BoxnetConfigurationForm : Form
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		private GroupBox groupBox;
		private Button authenticateBtn;
		private Label authenticationInfo;
		private Label label1;
		private Button okBtn;
		private Button cancelBtn;

		public BoxnetConfigurationForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Only the initial "Not yet authenticated." text is set here, so any later status must be
		/// written through this property.
		/// </summary>
		public Label AuthenticationInfo
		{
			get { return this.authenticationInfo; }
		}

		public Button AuthenticateBtn
		{
			get { return this.authenticateBtn; }
		}

		/// <summary>
		/// OK ends the dialog with DialogResult.OK because of its DialogResult setting, and Enter
		/// does the same because it is the AcceptButton.
		/// </summary>
		public Button OkBtn
		{
			get { return this.okBtn; }
		}

		public Button CancelBtn
		{
			get { return this.cancelBtn; }
		}

		#region Windows Form Designer generated code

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxnetConfigurationForm));
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.authenticationInfo = new System.Windows.Forms.Label();
			this.authenticateBtn = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox
			// 
			this.groupBox.Controls.Add(this.authenticationInfo);
			this.groupBox.Controls.Add(this.authenticateBtn);
			this.groupBox.Controls.Add(this.label1);
			this.groupBox.Location = new System.Drawing.Point(12, 12);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(268, 64);
			this.groupBox.TabIndex = 0;
			this.groupBox.TabStop = false;
			this.groupBox.Text = "Authentication";
			// 
			// authenticationInfo
			// 
			this.authenticationInfo.AutoSize = true;
			this.authenticationInfo.Location = new System.Drawing.Point(6, 40);
			this.authenticationInfo.Name = "authenticationInfo";
			this.authenticationInfo.Size = new System.Drawing.Size(66, 13);
			this.authenticationInfo.TabIndex = 2;
			this.authenticationInfo.Text = "Not yet authenticated.";
			// 
			// authenticateBtn
			// 
			this.authenticateBtn.Location = new System.Drawing.Point(144, 24);
			this.authenticateBtn.Name = "authenticateBtn";
			this.authenticateBtn.Size = new System.Drawing.Size(118, 23);
			this.authenticateBtn.TabIndex = 1;
			this.authenticateBtn.Text = "Authenticate Teldera";
			this.authenticateBtn.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "You must authenticate:";
			// 
			// okBtn
			// 
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBtn.Location = new System.Drawing.Point(110, 91);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(82, 23);
			this.okBtn.TabIndex = 1;
			this.okBtn.Text = "Ok";
			this.okBtn.UseVisualStyleBackColor = true;
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(198, 91);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(82, 23);
			this.cancelBtn.TabIndex = 2;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.UseVisualStyleBackColor = true;
			this.cancelBtn.Click += new System.EventHandler((sender, e) => this.Close());
			// 
			// BoxnetConfigurationForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(292, 126);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.groupBox);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BoxnetConfigurationForm";
			this.Text = "Amazon S3 Configuration";
			this.groupBox.ResumeLayout(false);
			this.groupBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
