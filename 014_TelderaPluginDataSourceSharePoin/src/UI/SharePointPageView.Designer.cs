namespace Teldera.Plugin.DataSource.SharePoint.UI {
	partial class SharePointPageView {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			// components is never assigned in InitializeComponent, so this null check is what
			// keeps Dispose from throwing.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.folderTreeView = new Teldera.UI.Controls.EnhancedTreeView();
			this.jumpToFolderTextBox = new Teldera.UI.Controls.SearchTextBox();
			this.loadingIndicator = new Teldera.UI.Controls.LoadingIndicator();
			this.errorLabel = new System.Windows.Forms.Label();
			this.treeViewContainer = new Teldera.UI.Controls.HighlightablePanel();
			this.treeViewContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// folderTreeView
			// 
			this.folderTreeView.AllowDrop = true;
			this.folderTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.folderTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.folderTreeView.HideSelection = false;
			this.folderTreeView.Location = new System.Drawing.Point(3, 3);
			this.folderTreeView.Name = "folderTreeView";
			this.folderTreeView.Size = new System.Drawing.Size(261, 274);
			this.folderTreeView.TabIndex = 1;
			// 
			// jumpToFolderTextBox
			// 
			this.jumpToFolderTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.jumpToFolderTextBox.GhostText = "Jump to folder";
			this.jumpToFolderTextBox.Location = new System.Drawing.Point(3, 3);
			this.jumpToFolderTextBox.Name = "jumpToFolderTextBox";
			this.jumpToFolderTextBox.Size = new System.Drawing.Size(261, 22);
			this.jumpToFolderTextBox.TabIndex = 4;
			// 
			// loadingIndicator
			// 
			this.loadingIndicator.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.loadingIndicator.Location = new System.Drawing.Point(26, 123);
			this.loadingIndicator.Message = "Loading sites & page libraries";
			this.loadingIndicator.Name = "loadingIndicator";
			this.loadingIndicator.Size = new System.Drawing.Size(213, 87);
			this.loadingIndicator.TabIndex = 5;
			this.loadingIndicator.Visible = false;
			// 
			// errorLabel
			// 
			this.errorLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.errorLabel.BackColor = System.Drawing.SystemColors.Window;
			this.errorLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.errorLabel.Location = new System.Drawing.Point(100, 143);
			this.errorLabel.Name = "errorLabel";
			this.errorLabel.Size = new System.Drawing.Size(68, 32);
			this.errorLabel.TabIndex = 6;
			this.errorLabel.Text = "Loading...";
			this.errorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.errorLabel.Visible = false;
			// 
			// treeViewContainer
			// 
			this.treeViewContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.treeViewContainer.Controls.Add(this.folderTreeView);
			this.treeViewContainer.Location = new System.Drawing.Point(0, 25);
			this.treeViewContainer.Name = "treeViewContainer";
			this.treeViewContainer.Size = new System.Drawing.Size(267, 280);
			this.treeViewContainer.TabIndex = 7;
			this.treeViewContainer.Text = "treeViewContainer";
			// 
			// SharePointPageView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.loadingIndicator);
			this.Controls.Add(this.jumpToFolderTextBox);
			this.Controls.Add(this.treeViewContainer);
			this.Name = "SharePointPageView";
			this.Size = new System.Drawing.Size(267, 305);
			this.treeViewContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// These fields are reached from outside only through the public properties in
		/// SharePointPageView.
		/// </summary>
		private Teldera.UI.Controls.EnhancedTreeView folderTreeView;
		private Teldera.UI.Controls.SearchTextBox jumpToFolderTextBox;
		private Teldera.UI.Controls.LoadingIndicator loadingIndicator;
		private System.Windows.Forms.Label errorLabel;
		private Teldera.UI.Controls.HighlightablePanel treeViewContainer;
	}
}
