using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;

namespace Teldera.Plugin.DataSource.Boxnet {
    public partial class BoxnetPageView {
        private void InitializeComponent() {
            this.FolderTreeView = new Teldera.UI.Controls.EnhancedTreeView();
            this.ErrorLabel = new System.Windows.Forms.Label();
            this.JumpToFolderTextBox = new Teldera.UI.Controls.SearchTextBox();
            this.LoadingIndicator = new Teldera.UI.Controls.LoadingIndicator();
            this.FolderTreeViewContainer = new Teldera.UI.Controls.HighlightablePanel();
            this.FolderTreeViewContainer.SuspendLayout();
            this.SuspendLayout();
            // FolderTreeView
            this.FolderTreeView.AllowDrop = true;
            this.FolderTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.FolderTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.FolderTreeView.HideSelection = false;
            this.FolderTreeView.Location = new System.Drawing.Point(3, 3);
            this.FolderTreeView.Name = "FolderTreeView";
            this.FolderTreeView.Size = new System.Drawing.Size(261, 274);
            this.FolderTreeView.TabIndex = 1;
            // ErrorLabel
            this.ErrorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this.ErrorLabel.BackColor = System.Drawing.SystemColors.Window;
            this.ErrorLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ErrorLabel.Location = new System.Drawing.Point(100, 148);
            this.ErrorLabel.Name = "ErrorLabel";
            this.ErrorLabel.Size = new System.Drawing.Size(68, 32);
            this.ErrorLabel.TabIndex = 2;
            this.ErrorLabel.Text = "Couldn\'t connect to cloud!";
            this.ErrorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.ErrorLabel.Visible = false;
            // JumpToFolderTextBox
            this.JumpToFolderTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.JumpToFolderTextBox.GhostText = "Jump to a page...";
            this.JumpToFolderTextBox.Location = new System.Drawing.Point(3, 3);
            this.JumpToFolderTextBox.Name = "JumpToFolderTextBox";
            this.JumpToFolderTextBox.Size = new System.Drawing.Size(261, 22);
            this.JumpToFolderTextBox.TabIndex = 4;
            // LoadingIndicator
            this.LoadingIndicator.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.None));
            this.LoadingIndicator.Location = new System.Drawing.Point(23, 117);
            this.LoadingIndicator.Message = "Loading pages";
            this.LoadingIndicator.Name = "LoadingIndicator";
            this.LoadingIndicator.Size = new System.Drawing.Size(225, 75);
            this.LoadingIndicator.TabIndex = 5;
            this.LoadingIndicator.Visible = false;
            // FolderTreeViewContainer
            this.FolderTreeViewContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.FolderTreeViewContainer.Controls.Add(this.FolderTreeView);
            this.FolderTreeViewContainer.Location = new System.Drawing.Point(0, 25);
            this.FolderTreeViewContainer.Name = "FolderTreeViewContainer";
            this.FolderTreeViewContainer.Size = new System.Drawing.Size(267, 280);
            this.FolderTreeViewContainer.TabIndex = 6;
            // BoxnetPageView
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LoadingIndicator);
            this.Controls.Add(this.JumpToFolderTextBox);
            this.Controls.Add(this.ErrorLabel);
            this.Controls.Add(this.FolderTreeViewContainer);
            this.Name = "BoxnetPageView";
            this.Size = new System.Drawing.Size(267, 305);
            this.FolderTreeViewContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
