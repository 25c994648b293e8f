/*
 * Shows a read-only unregister code that the caller sets, and when shown builds a link URL from it
 * as the link's tooltip. Clicking the link opens that URL through Process.Start. Every attempt to
 * close the form, including the Close button, first asks for confirmation, and choosing Cancel
 * keeps the form open. Callers must fill UnregistrationCodeTextBox before ShowDialog, since the
 * URL is built in the Shown handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class UnregisterDialog : Form
	{
		private string url = string.Empty;
		private IContainer components = null;
		private LinkLabel getCodeLinkLabel;
		private Button closeButton;
		private TextBox unregistrationCodeTextBox;
		private Label label0;
		private ToolTip toolTip;
		public UnregisterDialog()
		{
			InitializeComponent();
		}

		public TextBox UnregistrationCodeTextBox
		{
			get
			{
				return unregistrationCodeTextBox;
			}
		}

		private void UnregisterDialog_Shown(object o, EventArgs ea)
		{
			url = string.Format("http://www.plugin-registration.example/register/s3a/s3a.php?unregister={0}", unregistrationCodeTextBox.Text);
			toolTip.SetToolTip(getCodeLinkLabel, url);
		}

		private void UnregisterDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			const string text = "Closing this dialog without using the code to unregister the plugin" +
				" may cause the plugin to malfunction." +
				"\n\nClick OK to close this dialog; otherwise click Cancel.";
			// Setting e.Cancel to true when the user picks Cancel keeps the form open; OK lets the
			// close go ahead.
			e.Cancel = (MessageBox.Show(text, "Warning", MessageBoxButtons.OKCancel) == DialogResult.Cancel);
		}

		private void getCodeLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start(url);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.getCodeLinkLabel = new System.Windows.Forms.LinkLabel();
			this.closeButton = new System.Windows.Forms.Button();
			this.unregistrationCodeTextBox = new System.Windows.Forms.TextBox();
			this.label0 = new System.Windows.Forms.Label();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// getCodeLinkLabel
			// 
			this.getCodeLinkLabel.AutoSize = true;
			this.getCodeLinkLabel.Location = new System.Drawing.Point(287, 9);
			this.getCodeLinkLabel.Name = "getCodeLinkLabel";
			this.getCodeLinkLabel.Size = new System.Drawing.Size(59, 13);
			this.getCodeLinkLabel.TabIndex = 5;
			this.getCodeLinkLabel.TabStop = true;
			this.getCodeLinkLabel.Text = "get results";
			this.getCodeLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.getCodeLinkLabel_LinkClicked);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(237, 32);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(109, 23);
			this.closeButton.TabIndex = 6;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// unregistrationCodeTextBox
			// 
			this.unregistrationCodeTextBox.Location = new System.Drawing.Point(106, 6);
			this.unregistrationCodeTextBox.Name = "unregistrationCodeTextBox";
			this.unregistrationCodeTextBox.ReadOnly = true;
			this.unregistrationCodeTextBox.Size = new System.Drawing.Size(175, 20);
			this.unregistrationCodeTextBox.TabIndex = 3;
			// 
			// label0
			// 
			this.label0.AutoSize = true;
			this.label0.Location = new System.Drawing.Point(12, 9);
			this.label0.Name = "label0";
			this.label0.Size = new System.Drawing.Size(88, 13);
			this.label0.TabIndex = 4;
			this.label0.Text = "Unregister code:";
			// 
			// UnregisterDialog
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(361, 65);
			this.Controls.Add(this.getCodeLinkLabel);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.unregistrationCodeTextBox);
			this.Controls.Add(this.label0);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "UnregisterDialog";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Unregister S3A";
			this.Shown += new System.EventHandler(this.UnregisterDialog_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UnregisterDialog_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
