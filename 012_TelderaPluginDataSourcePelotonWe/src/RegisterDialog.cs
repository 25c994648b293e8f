/*
 * A modal form that shows a read-only machine code and accepts a registration code. Register is
 * enabled only when the text is non-empty and parses as a hex string. When shown, the form builds
 * a link URL from the machine code and sets it as the link's tooltip, and clicking the link opens
 * that URL through Process.Start. Callers must fill MachineCodeTextBox before ShowDialog, because
 * the URL is built in the Shown handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Utility;
using System.Diagnostics;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class RegisterDialog : Form
	{
		private string url = string.Empty;
		private IContainer components = null;
		private TextBox registrationCodeTextBox;
		private TextBox machineCodeTextBox;
		private LinkLabel linkLabel1;
		private Button cancelButton;
		private Button registerButton;
		private Label label2;
		private Label label1;
		private Label label0;
		private ToolTip toolTip;
		public RegisterDialog()
		{
			InitializeComponent();
		}

		public Button RegisterButton
		{
			get
			{
				return registerButton;
			}
		}

		public TextBox MachineCodeTextBox
		{
			get
			{
				return machineCodeTextBox;
			}
		}

		public TextBox RegistrationCodeTextBox
		{
			get
			{
				return registrationCodeTextBox;
			}
		}

		private void RegisterDialog_Shown(object o, EventArgs ea)
		{
			url = string.Format("http://www.plugin-registration.example/register/s3a/s3a.php?registration={0}", machineCodeTextBox.Text);
			toolTip.SetToolTip(linkLabel1, url);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.registrationCodeTextBox = new System.Windows.Forms.TextBox();
			this.machineCodeTextBox = new System.Windows.Forms.TextBox();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.registerButton = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label0 = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// registrationCodeTextBox
			// 
			this.registrationCodeTextBox.Location = new System.Drawing.Point(104, 67);
			this.registrationCodeTextBox.Name = "registrationCodeTextBox";
			this.registrationCodeTextBox.Size = new System.Drawing.Size(333, 20);
			this.registrationCodeTextBox.TabIndex = 8;
			this.registrationCodeTextBox.TextChanged += delegate(object sender, EventArgs e)
			{
				registerButton.Enabled = !StringUtility.IsNullOrEmpty(registrationCodeTextBox.Text);
				try
				{
					byte[] value = StringUtility.ParseHexString(registrationCodeTextBox.Text);
				}
				catch (Exception)
				{
					registerButton.Enabled = false;
				}
			};
			// 
			// machineCodeTextBox
			// 
			this.machineCodeTextBox.Location = new System.Drawing.Point(104, 36);
			this.machineCodeTextBox.Name = "machineCodeTextBox";
			this.machineCodeTextBox.ReadOnly = true;
			this.machineCodeTextBox.Size = new System.Drawing.Size(333, 20);
			this.machineCodeTextBox.TabIndex = 5;
			// 
			// linkLabel1
			// 
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Location = new System.Drawing.Point(443, 70);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(44, 13);
			this.linkLabel1.TabIndex = 9;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "get code";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(delegate(object sender, LinkLabelLinkClickedEventArgs e)
			{
				Process.Start(url);
			});
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(328, 105);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(109, 23);
			this.cancelButton.TabIndex = 12;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// registerButton
			// 
			this.registerButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.registerButton.Enabled = false;
			this.registerButton.Location = new System.Drawing.Point(187, 105);
			this.registerButton.Name = "registerButton";
			this.registerButton.Size = new System.Drawing.Size(109, 23);
			this.registerButton.TabIndex = 11;
			this.registerButton.Text = "Register";
			this.registerButton.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 70);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(86, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "Registration code:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 39);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(78, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Machine code:";
			// 
			// label0
			// 
			this.label0.AutoEllipsis = true;
			this.label0.AutoSize = true;
			this.label0.Location = new System.Drawing.Point(12, 9);
			this.label0.Name = "label0";
			this.label0.Size = new System.Drawing.Size(424, 13);
			this.label0.TabIndex = 6;
			this.label0.Text = "1. Copy machine code, 2. Click get code, 3. Log in to the web site, 4. Paste regi" +
				"stration code here, 5. Click Register.";
			// 
			// RegisterDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(494, 140);
			this.Controls.Add(this.registrationCodeTextBox);
			this.Controls.Add(this.machineCodeTextBox);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.registerButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label0);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "RegisterDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "S3A Registration";
			this.Shown += new System.EventHandler(RegisterDialog_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
