/*
 * A fixed-size dialog that lists an upload item's errors, one row each, with the item name and a
 * message.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.Uploader {
	public class ErrorListForm : Form {
		private IContainer components;
		private ListView lvwMessages;
		private ColumnHeader colItem;
		private ColumnHeader colMessage;
		private Button closeButton;
		private Button okButton;

		public ErrorListForm(BaseUploadItem uploadItem) {
			InitializeComponent();

			Icon = GeneralResources.Teldera;

			foreach (var error in uploadItem.Errors) {
				// The message falls back to the exception's message, then to an empty string. An
				// error with only an exception shows that exception's text.
				var item = new[] { error.ItemName, error.Message ?? (error.Error != null ? error.Error.Message : null) ?? string.Empty };
				lvwMessages.Items.Add(new ListViewItem(item));
			}
		}

		/// <summary>
		/// Disposes designer components only on explicit disposal.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.lvwMessages = new ListView();
			this.colItem = new ColumnHeader();
			this.colMessage = new ColumnHeader();
			this.closeButton = new Button();
			this.okButton = new Button();
			this.SuspendLayout();
			// 
			// lvwMessages
			// 
			this.lvwMessages.Columns.AddRange(new ColumnHeader[] {
				this.colItem,
				this.colMessage});
			this.lvwMessages.Location = new Point(12, 12);
			this.lvwMessages.Name = "lvwMessages";
			this.lvwMessages.ShowItemToolTips = true;
			this.lvwMessages.Size = new Size(570, 192);
			this.lvwMessages.TabIndex = 0;
			this.lvwMessages.UseCompatibleStateImageBehavior = false;
			this.lvwMessages.View = View.Details;
			// 
			// colItem
			// 
			this.colItem.Text = "Item";
			// 
			// colMessage
			// 
			this.colMessage.Text = "Message";
			this.colMessage.Width = 440;
			// 
			// closeButton
			// 
			this.closeButton.Location = new Point(299, 210);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Location = new Point(218, 210);
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size(75, 23);
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// ErrorListForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.ClientSize = new Size(594, 242);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.lvwMessages);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ErrorListForm";
			this.ShowInTaskbar = false;
			this.Text = "Errors";
			this.ResumeLayout(false);
		}
	}
}
