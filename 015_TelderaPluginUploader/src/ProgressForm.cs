/*
 * An upload-progress window that builds no rows itself. Callers fill its header table and its
 * scrolling items table, and wire the Close button through the exposed properties.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.Uploader {
	public class ProgressForm : Form {
		private IContainer components;
		private ToolTip toolTip;
		private TableLayoutPanel tlpHeader;
		private Label lineLabel;
		private Panel pnlUploadItems;
		private TableLayoutPanel tlpUploadItems;
		private Button closeButton;

		public ProgressForm() {
			InitializeComponent();
		}

		public TableLayoutPanel HeaderTableLayoutPanel { get { return tlpHeader; } }
		/// <summary>
		/// This table sits in an auto-scrolling panel. Rows added past the panel's height scroll
		/// instead of growing the form.
		/// </summary>
		public TableLayoutPanel UploadTableLayoutPanel { get { return tlpUploadItems; } }
		/// <summary>
		/// It is also the AcceptButton, so pressing Enter clicks it. It has no DialogResult, so any
		/// closing must be attached by the caller.
		/// </summary>
		public Button CloseButton { get { return this.closeButton; } }
		public ToolTip ToolTip { get { return this.toolTip; } }

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new Container();
			this.toolTip = new ToolTip(this.components);
			this.tlpHeader = new TableLayoutPanel();
			this.lineLabel = new Label();
			this.pnlUploadItems = new Panel();
			this.tlpUploadItems = new TableLayoutPanel();
			this.closeButton = new Button();
			this.pnlUploadItems.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolTip
			// 
			this.toolTip.ShowAlways = true;
			// 
			// tlpHeader
			// 
			this.tlpHeader.AutoSize = true;
			this.tlpHeader.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tlpHeader.ColumnCount = 1;
			this.tlpHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
			this.tlpHeader.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.tlpHeader.Location = new Point(13, 13);
			this.tlpHeader.Name = "tlpHeader";
			this.tlpHeader.RowCount = 1;
			this.tlpHeader.RowStyles.Add(new RowStyle(SizeType.Absolute, 24F));
			this.tlpHeader.Size = new Size(200, 24);
			this.tlpHeader.TabIndex = 0;
			// 
			// lineLabel
			// 
			this.lineLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.lineLabel.BackColor = SystemColors.ControlDarkDark;
			this.lineLabel.Location = new Point(13, 40);
			this.lineLabel.Margin = new Padding(0);
			this.lineLabel.Name = "lineLabel";
			this.lineLabel.Size = new Size(643, 1);
			this.lineLabel.TabIndex = 0;
			// 
			// pnlUploadItems
			// 
			this.pnlUploadItems.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.pnlUploadItems.AutoScroll = true;
			this.pnlUploadItems.Controls.Add(this.tlpUploadItems);
			this.pnlUploadItems.Location = new Point(13, 46);
			this.pnlUploadItems.Name = "pnlUploadItems";
			this.pnlUploadItems.Size = new Size(643, 247);
			this.pnlUploadItems.TabIndex = 1;
			// 
			// tlpUploadItems
			// 
			this.tlpUploadItems.AutoSize = true;
			this.tlpUploadItems.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tlpUploadItems.ColumnCount = 1;
			this.tlpUploadItems.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
			this.tlpUploadItems.Location = new Point(0, 0);
			this.tlpUploadItems.Margin = new Padding(0);
			this.tlpUploadItems.Name = "tlpUploadItems";
			this.tlpUploadItems.RowCount = 1;
			this.tlpUploadItems.RowStyles.Add(new RowStyle(SizeType.Absolute, 100F));
			this.tlpUploadItems.Size = new Size(200, 100);
			this.tlpUploadItems.TabIndex = 0;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = AnchorStyles.Bottom;
			this.closeButton.Location = new Point(297, 299);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(75, 23);
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			// 
			// ProgressForm
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(668, 334);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.lineLabel);
			this.Controls.Add(this.pnlUploadItems);
			this.Controls.Add(this.tlpHeader);
			this.MinimumSize = new Size(16, 300);
			this.Name = "ProgressForm";
			this.Text = "Upload Progress";
			this.pnlUploadItems.ResumeLayout(false);
			this.pnlUploadItems.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
