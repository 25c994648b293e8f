namespace Teldera.Plugin.Uploader {
	partial class WorkFlowDialog {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkFlowDialog));
			this._pButtons = new System.Windows.Forms.Panel();
			this._bCancel = new System.Windows.Forms.Button();
			this._bUpload = new System.Windows.Forms.Button();
			this._pUploadChoice = new System.Windows.Forms.Panel();
			this._gUploadTarget = new System.Windows.Forms.GroupBox();
			this._rbuEmailAndAttachment = new System.Windows.Forms.RadioButton();
			this._rbuAttachment = new System.Windows.Forms.RadioButton();
			this._rbuEmail = new System.Windows.Forms.RadioButton();
			this._tt = new System.Windows.Forms.ToolTip(this.components);
			this._pHeader = new System.Windows.Forms.Panel();
			this._pUploads = new System.Windows.Forms.Panel();
			this._pButtons.SuspendLayout();
			this._pUploadChoice.SuspendLayout();
			this._gUploadTarget.SuspendLayout();
			this.SuspendLayout();
			// 
			// _pButtons
			// 
			this._pButtons.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._pButtons.Controls.Add(this._bCancel);
			this._pButtons.Controls.Add(this._bUpload);
			this._pButtons.Location = new System.Drawing.Point(10, 302);
			this._pButtons.Name = "_pButtons";
			this._pButtons.Size = new System.Drawing.Size(784, 50);
			this._pButtons.TabIndex = 2;
			// 
			// _bCancel
			// 
			this._bCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._bCancel.Location = new System.Drawing.Point(605, 15);
			this._bCancel.Name = "_bCancel";
			this._bCancel.Size = new System.Drawing.Size(160, 23);
			this._bCancel.TabIndex = 1;
			this._bCancel.Text = "Cancel";
			this._bCancel.UseVisualStyleBackColor = true;
			// 
			// _bUpload
			// 
			this._bUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._bUpload.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._bUpload.Location = new System.Drawing.Point(412, 15);
			this._bUpload.Name = "_bUpload";
			this._bUpload.Size = new System.Drawing.Size(160, 23);
			this._bUpload.TabIndex = 0;
			this._bUpload.Text = "Upload";
			this._bUpload.UseVisualStyleBackColor = true;
			// 
			// _pUploadChoice
			// 
			this._pUploadChoice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._pUploadChoice.Controls.Add(this._gUploadTarget);
			this._pUploadChoice.Location = new System.Drawing.Point(10, 10);
			this._pUploadChoice.Name = "_pUploadChoice";
			this._pUploadChoice.Size = new System.Drawing.Size(784, 45);
			this._pUploadChoice.TabIndex = 0;
			// 
			// _gUploadTarget
			// 
			this._gUploadTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._gUploadTarget.Controls.Add(this._rbuEmailAndAttachment);
			this._gUploadTarget.Controls.Add(this._rbuAttachment);
			this._gUploadTarget.Controls.Add(this._rbuEmail);
			this._gUploadTarget.Location = new System.Drawing.Point(0, 0);
			this._gUploadTarget.Name = "_gUploadTarget";
			this._gUploadTarget.Size = new System.Drawing.Size(784, 45);
			this._gUploadTarget.TabIndex = 0;
			this._gUploadTarget.TabStop = false;
			this._gUploadTarget.Text = "Upload from";
			// 
			// _rbuEmailAndAttachment
			// 
			this._rbuEmailAndAttachment.AutoSize = true;
			this._rbuEmailAndAttachment.Location = new System.Drawing.Point(215, 19);
			this._rbuEmailAndAttachment.Name = "_rbuEmailAndAttachment";
			this._rbuEmailAndAttachment.Size = new System.Drawing.Size(138, 17);
			this._rbuEmailAndAttachment.TabIndex = 2;
			this._rbuEmailAndAttachment.TabStop = true;
			this._rbuEmailAndAttachment.Text = "E-Mail and attachment(s)";
			this._rbuEmailAndAttachment.UseVisualStyleBackColor = true;
			this._rbuEmailAndAttachment.CheckedChanged += new System.EventHandler(this.UploadChoice_CheckedChanged);
			// 
			// _rbuAttachment
			// 
			this._rbuAttachment.AutoSize = true;
			this._rbuAttachment.Location = new System.Drawing.Point(10, 19);
			this._rbuAttachment.Name = "_rbuAttachment";
			this._rbuAttachment.Size = new System.Drawing.Size(106, 17);
			this._rbuAttachment.TabIndex = 0;
			this._rbuAttachment.Text = "Attachment(s)";
			this._rbuAttachment.UseVisualStyleBackColor = true;
			this._rbuAttachment.CheckedChanged += new System.EventHandler(this.UploadChoice_CheckedChanged);
			// 
			// _rbuEmail
			// 
			this._rbuEmail.AutoSize = true;
			this._rbuEmail.Location = new System.Drawing.Point(136, 19);
			this._rbuEmail.Name = "_rbuEmail";
			this._rbuEmail.Size = new System.Drawing.Size(55, 17);
			this._rbuEmail.TabIndex = 1;
			this._rbuEmail.Text = "E-Mail";
			this._rbuEmail.UseVisualStyleBackColor = true;
			this._rbuEmail.CheckedChanged += new System.EventHandler(this.UploadChoice_CheckedChanged);
			// 
			// _tt
			// 
			this._tt.AutomaticDelay = 200;
			// 
			// _pHeader
			// 
			this._pHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._pHeader.Location = new System.Drawing.Point(10, 58);
			this._pHeader.Margin = new System.Windows.Forms.Padding(0);
			this._pHeader.Name = "_pHeader";
			this._pHeader.Size = new System.Drawing.Size(784, 57);
			this._pHeader.TabIndex = 0;
			// 
			// _pUploads
			// 
			this._pUploads.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._pUploads.AutoScroll = true;
			this._pUploads.Location = new System.Drawing.Point(10, 115);
			this._pUploads.Margin = new System.Windows.Forms.Padding(0);
			this._pUploads.Name = "_pUploads";
			this._pUploads.Size = new System.Drawing.Size(784, 187);
			this._pUploads.TabIndex = 1;
			// 
			// WorkFlowDialog
			// 
			this.AcceptButton = this._bUpload;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._bCancel;
			this.ClientSize = new System.Drawing.Size(804, 362);
			this.Controls.Add(this._pUploadChoice);
			this.Controls.Add(this._pUploads);
			this.Controls.Add(this._pHeader);
			this.Controls.Add(this._pButtons);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Location = new System.Drawing.Point(200, 100);
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 200);
			this.Name = "WorkFlowDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Upload files and e-mails into Teldera ILDS";
			this._pButtons.ResumeLayout(false);
			this._pUploadChoice.ResumeLayout(false);
			this._gUploadTarget.ResumeLayout(false);
			this._gUploadTarget.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel _pButtons;
		private System.Windows.Forms.Button _bUpload;
		private System.Windows.Forms.Button _bCancel;
		private System.Windows.Forms.Panel _pUploadChoice;
		private System.Windows.Forms.GroupBox _gUploadTarget;
		private System.Windows.Forms.RadioButton _rbuAttachment;
		private System.Windows.Forms.RadioButton _rbuEmail;
		private System.Windows.Forms.ToolTip _tt;
		private System.Windows.Forms.Panel _pHeader;
		private System.Windows.Forms.Panel _pUploads;
		private System.Windows.Forms.RadioButton _rbuEmailAndAttachment;
	}
}
