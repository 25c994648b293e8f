namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	partial class SitesManagementForm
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
			this._groupbox_Sites = new System.Windows.Forms.GroupBox();
			this._listbox_Sites = new System.Windows.Forms.ListBox();
			this._button_Add = new System.Windows.Forms.Button();
			this._button_Edit = new System.Windows.Forms.Button();
			this._button_Delete = new System.Windows.Forms.Button();
			this._button_Cancel = new System.Windows.Forms.Button();
			this._groupbox_Sites.SuspendLayout();
			this.SuspendLayout();
			// 
			// _groupbox_Sites
			// 
			this._groupbox_Sites.Controls.Add(this._button_Delete);
			this._groupbox_Sites.Controls.Add(this._listbox_Sites);
			this._groupbox_Sites.Controls.Add(this._button_Edit);
			this._groupbox_Sites.Controls.Add(this._button_Add);
			this._groupbox_Sites.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this._groupbox_Sites.Location = new System.Drawing.Point(12, 12);
			this._groupbox_Sites.Name = "_groupbox_Sites";
			this._groupbox_Sites.Size = new System.Drawing.Size(328, 218);
			this._groupbox_Sites.TabIndex = 0;
			this._groupbox_Sites.TabStop = false;
			this._groupbox_Sites.Text = "";
			// 
			// _listbox_Sites
			// 
			this._listbox_Sites.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this._listbox_Sites.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this._listbox_Sites.FormattingEnabled = true;
			this._listbox_Sites.Location = new System.Drawing.Point(6, 19);
			this._listbox_Sites.Name = "_listbox_Sites";
			this._listbox_Sites.Size = new System.Drawing.Size(311, 158);
			this._listbox_Sites.TabIndex = 0;
			// 
			// _button_Add
			// 
			this._button_Add.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this._button_Add.Location = new System.Drawing.Point(6, 183);
			this._button_Add.Name = "_button_Add";
			this._button_Add.Size = new System.Drawing.Size(94, 23);
			this._button_Add.TabIndex = 1;
			this._button_Add.Text = "";
			this._button_Add.UseVisualStyleBackColor = true;
			// 
			// _button_Edit
			// 
			this._button_Edit.Enabled = false;
			this._button_Edit.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this._button_Edit.Location = new System.Drawing.Point(114, 183);
			this._button_Edit.Name = "_button_Edit";
			this._button_Edit.Size = new System.Drawing.Size(94, 23);
			this._button_Edit.TabIndex = 2;
			this._button_Edit.Text = "";
			this._button_Edit.UseVisualStyleBackColor = true;
			// 
			// _button_Delete
			// 
			this._button_Delete.Enabled = false;
			this._button_Delete.Font = new System.Drawing.Font("", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this._button_Delete.Location = new System.Drawing.Point(223, 183);
			this._button_Delete.Name = "_button_Delete";
			this._button_Delete.Size = new System.Drawing.Size(94, 23);
			this._button_Delete.TabIndex = 3;
			this._button_Delete.Text = "";
			this._button_Delete.UseVisualStyleBackColor = true;
			// 
			// _button_Cancel
			// 
			this._button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._button_Cancel.Location = new System.Drawing.Point(254, 244);
			this._button_Cancel.Name = "_button_Cancel";
			this._button_Cancel.Size = new System.Drawing.Size(75, 23);
			this._button_Cancel.TabIndex = 1;
			this._button_Cancel.Text = "";
			this._button_Cancel.UseVisualStyleBackColor = true;
			// 
			// SitesManagementForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._button_Cancel;
			this.ClientSize = new System.Drawing.Size(350, 276);
			this.Controls.Add(this._button_Cancel);
			this.Controls.Add(this._groupbox_Sites);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SitesManagementForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "";
			this._groupbox_Sites.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.GroupBox _groupbox_Sites;
		private System.Windows.Forms.ListBox _listbox_Sites;
		private System.Windows.Forms.Button _button_Delete;
		private System.Windows.Forms.Button _button_Edit;
		private System.Windows.Forms.Button _button_Add;
		private System.Windows.Forms.Button _button_Cancel;
	}
}
