namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	partial class SiteConfigurationForm
	{
		private System.ComponentModel.IContainer components = null;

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
			this._groupbox_ConfigurationSite = new System.Windows.Forms.GroupBox();
			this._label_SiteUrlHint = new System.Windows.Forms.Label();
			this._text_SiteUrl = new System.Windows.Forms.TextBox();
			this._label_SiteUrl = new System.Windows.Forms.Label();
			this._groupbox_Credentials = new System.Windows.Forms.GroupBox();
			this._checkbox_UseWindowsID = new System.Windows.Forms.CheckBox();
			this._text_Password = new System.Windows.Forms.TextBox();
			this._label_Password = new System.Windows.Forms.Label();
			this._label_UsernameHint = new System.Windows.Forms.Label();
			this._text_Username = new System.Windows.Forms.TextBox();
			this._label_Username = new System.Windows.Forms.Label();
			this._button_Cancel = new System.Windows.Forms.Button();
			this._button_OK = new System.Windows.Forms.Button();
			this._SPLoader = new Teldera.UI.Controls.AnimatedPictureBox();
			this._box_SPLoader = new System.Windows.Forms.Panel();
			this._label_Loading = new System.Windows.Forms.Label();
			this._groupbox_ConfigurationSite.SuspendLayout();
			this._groupbox_Credentials.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._SPLoader)).BeginInit();
			this._box_SPLoader.SuspendLayout();
			this.SuspendLayout();
			// 
			// _groupbox_ConfigurationSite
			// 
			this._groupbox_ConfigurationSite.Controls.Add(this._label_SiteUrlHint);
			this._groupbox_ConfigurationSite.Controls.Add(this._text_SiteUrl);
			this._groupbox_ConfigurationSite.Controls.Add(this._label_SiteUrl);
			this._groupbox_ConfigurationSite.Location = new System.Drawing.Point(12, 12);
			this._groupbox_ConfigurationSite.Name = "_groupbox_ConfigurationSite";
			this._groupbox_ConfigurationSite.Size = new System.Drawing.Size(343, 68);
			this._groupbox_ConfigurationSite.TabIndex = 0;
			this._groupbox_ConfigurationSite.TabStop = false;
			this._groupbox_ConfigurationSite.Text = "";
			// 
			// _label_SiteUrlHint
			// 
			this._label_SiteUrlHint.AutoSize = true;
			this._label_SiteUrlHint.ForeColor = System.Drawing.Color.DimGray;
			this._label_SiteUrlHint.Location = new System.Drawing.Point(49, 44);
			this._label_SiteUrlHint.Name = "_label_SiteUrlHint";
			this._label_SiteUrlHint.Size = new System.Drawing.Size(134, 13);
			this._label_SiteUrlHint.TabIndex = 2;
			this._label_SiteUrlHint.Text = "";
			// 
			// _text_SiteUrl
			// 
			this._text_SiteUrl.Location = new System.Drawing.Point(52, 21);
			this._text_SiteUrl.Name = "_text_SiteUrl";
			this._text_SiteUrl.Size = new System.Drawing.Size(281, 20);
			this._text_SiteUrl.TabIndex = 0;
			// 
			// _label_SiteUrl
			// 
			this._label_SiteUrl.AutoSize = true;
			this._label_SiteUrl.Location = new System.Drawing.Point(16, 26);
			this._label_SiteUrl.Name = "_label_SiteUrl";
			this._label_SiteUrl.Size = new System.Drawing.Size(32, 13);
			this._label_SiteUrl.TabIndex = 0;
			this._label_SiteUrl.Text = "";
			// 
			// _groupbox_Credentials
			// 
			this._groupbox_Credentials.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this._groupbox_Credentials.Controls.Add(this._checkbox_UseWindowsID);
			this._groupbox_Credentials.Controls.Add(this._text_Password);
			this._groupbox_Credentials.Controls.Add(this._label_Password);
			this._groupbox_Credentials.Controls.Add(this._label_UsernameHint);
			this._groupbox_Credentials.Controls.Add(this._text_Username);
			this._groupbox_Credentials.Controls.Add(this._label_Username);
			this._groupbox_Credentials.Location = new System.Drawing.Point(12, 87);
			this._groupbox_Credentials.Name = "_groupbox_Credentials";
			this._groupbox_Credentials.Size = new System.Drawing.Size(343, 119);
			this._groupbox_Credentials.TabIndex = 1;
			this._groupbox_Credentials.TabStop = false;
			this._groupbox_Credentials.Text = "";
			// 
			// _checkbox_UseWindowsID
			// 
			this._checkbox_UseWindowsID.AutoSize = true;
			this._checkbox_UseWindowsID.Location = new System.Drawing.Point(19, 18);
			this._checkbox_UseWindowsID.Name = "_checkbox_UseWindowsID";
			this._checkbox_UseWindowsID.Size = new System.Drawing.Size(123, 17);
			this._checkbox_UseWindowsID.TabIndex = 1;
			this._checkbox_UseWindowsID.Text = "";
			this._checkbox_UseWindowsID.UseVisualStyleBackColor = true;
			this._checkbox_UseWindowsID.CheckedChanged += new System.EventHandler(delegate(object sender, System.EventArgs e)
			{
				_text_Username.Enabled = _text_Password.Enabled = !_checkbox_UseWindowsID.Checked;
				OnControlsInputChanged(sender, System.EventArgs.Empty);
			});
			// 
			// _text_Password
			// 
			this._text_Password.Location = new System.Drawing.Point(83, 85);
			this._text_Password.Name = "_text_Password";
			this._text_Password.Size = new System.Drawing.Size(169, 20);
			this._text_Password.TabIndex = 3;
			this._text_Password.UseSystemPasswordChar = true;
			// 
			// _label_Password
			// 
			this._label_Password.AutoSize = true;
			this._label_Password.Location = new System.Drawing.Point(16, 88);
			this._label_Password.Name = "_label_Password";
			this._label_Password.Size = new System.Drawing.Size(56, 13);
			this._label_Password.TabIndex = 4;
			this._label_Password.Text = "";
			// 
			// _label_UsernameHint
			// 
			this._label_UsernameHint.AutoSize = true;
			this._label_UsernameHint.ForeColor = System.Drawing.Color.DimGray;
			this._label_UsernameHint.Location = new System.Drawing.Point(80, 64);
			this._label_UsernameHint.Name = "_label_UsernameHint";
			this._label_UsernameHint.Size = new System.Drawing.Size(144, 13);
			this._label_UsernameHint.TabIndex = 3;
			this._label_UsernameHint.Text = "";
			// 
			// _text_Username
			// 
			this._text_Username.Location = new System.Drawing.Point(83, 41);
			this._text_Username.Name = "_text_Username";
			this._text_Username.Size = new System.Drawing.Size(169, 20);
			this._text_Username.TabIndex = 2;
			// 
			// _label_Username
			// 
			this._label_Username.AutoSize = true;
			this._label_Username.Location = new System.Drawing.Point(16, 46);
			this._label_Username.Name = "_label_Username";
			this._label_Username.Size = new System.Drawing.Size(61, 13);
			this._label_Username.TabIndex = 0;
			this._label_Username.Text = "";
			// 
			// _button_Cancel
			// 
			this._button_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this._button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._button_Cancel.Location = new System.Drawing.Point(280, 221);
			this._button_Cancel.Name = "_button_Cancel";
			this._button_Cancel.Size = new System.Drawing.Size(75, 23);
			this._button_Cancel.TabIndex = 5;
			this._button_Cancel.Text = "";
			this._button_Cancel.UseVisualStyleBackColor = true;
			this._button_Cancel.Click += new System.EventHandler(this._button_Cancel_Click);
			// 
			// _button_OK
			// 
			this._button_OK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this._button_OK.Enabled = false;
			this._button_OK.Location = new System.Drawing.Point(199, 221);
			this._button_OK.Name = "_button_OK";
			this._button_OK.Size = new System.Drawing.Size(75, 23);
			this._button_OK.TabIndex = 4;
			this._button_OK.Text = "";
			this._button_OK.UseVisualStyleBackColor = true;
			this._button_OK.Click += new System.EventHandler(this._button_OK_Click);
			// 
			// _SPLoader
			// 
			this._SPLoader.Location = new System.Drawing.Point(151, 0);
			this._SPLoader.Name = "_SPLoader";
			this._SPLoader.Size = new System.Drawing.Size(32, 32);
			this._SPLoader.TabIndex = 6;
			this._SPLoader.TabStop = false;
			// 
			// _box_SPLoader
			// 
			this._box_SPLoader.Controls.Add(this._label_Loading);
			this._box_SPLoader.Controls.Add(this._SPLoader);
			this._box_SPLoader.Location = new System.Drawing.Point(12, 212);
			this._box_SPLoader.Name = "_box_SPLoader";
			this._box_SPLoader.Size = new System.Drawing.Size(183, 32);
			this._box_SPLoader.TabIndex = 7;
			this._box_SPLoader.Visible = false;
			// 
			// _label_Loading
			// 
			this._label_Loading.AutoSize = true;
			this._label_Loading.Location = new System.Drawing.Point(3, 11);
			this._label_Loading.Name = "_label_Loading";
			this._label_Loading.Size = new System.Drawing.Size(107, 13);
			this._label_Loading.TabIndex = 7;
			this._label_Loading.Text = "";
			// 
			// SiteConfigurationForm
			// 
			this.AcceptButton = this._button_OK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._button_Cancel;
			this.ClientSize = new System.Drawing.Size(368, 256);
			this.Controls.Add(this._button_OK);
			this.Controls.Add(this._button_Cancel);
			this.Controls.Add(this._groupbox_Credentials);
			this.Controls.Add(this._groupbox_ConfigurationSite);
			this.Controls.Add(this._box_SPLoader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SiteConfigurationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "";
			this._groupbox_ConfigurationSite.ResumeLayout(false);
			this._groupbox_ConfigurationSite.PerformLayout();
			this._groupbox_Credentials.ResumeLayout(false);
			this._groupbox_Credentials.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this._SPLoader)).EndInit();
			this._box_SPLoader.ResumeLayout(false);
			this._box_SPLoader.PerformLayout();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.GroupBox _groupbox_ConfigurationSite;
		private System.Windows.Forms.Label _label_SiteUrlHint;
		private System.Windows.Forms.TextBox _text_SiteUrl;
		private System.Windows.Forms.Label _label_SiteUrl;
		private System.Windows.Forms.GroupBox _groupbox_Credentials;
		private System.Windows.Forms.TextBox _text_Password;
		private System.Windows.Forms.Label _label_Password;
		private System.Windows.Forms.Label _label_UsernameHint;
		private System.Windows.Forms.TextBox _text_Username;
		private System.Windows.Forms.Label _label_Username;
		private System.Windows.Forms.Button _button_Cancel;
		private System.Windows.Forms.Button _button_OK;
		private Teldera.UI.Controls.AnimatedPictureBox _SPLoader;
		private System.Windows.Forms.Panel _box_SPLoader;
		private System.Windows.Forms.Label _label_Loading;
		private System.Windows.Forms.CheckBox _checkbox_UseWindowsID;
	}
}
