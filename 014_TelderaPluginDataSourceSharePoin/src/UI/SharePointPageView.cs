/*
 * Builds the SharePoint folder-picker control: a jump-to-folder search box above a bordered panel
 * holding the folder tree, with a loading indicator and an error label overlaid in the centre. Its
 * properties expose these child controls so that outside code can fill the tree, show progress or
 * errors, and react to input.
 */
using System.Windows.Forms;
using System.Drawing;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Properties;
using Teldera.UI.Controllers;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.UI.Resources;
using Teldera.Utility;


namespace Teldera.Plugin.DataSource.SharePoint.UI {
	public partial class SharePointPageView : UserControl {
		public SharePointPageView() {
			// The controls are created here, so the image and visibility tweaks below must come
			// after this call.
			InitializeComponent();
			this.JumpToFolderTextBox.ClearSearchIconLabel.Visible = false;
			((IconTextBox)this.JumpToFolderTextBox.GhostIconTextBox).IconBox.Image = Images.FolderOpen16.ToBitmap();
			this.ErrorLabel.Image = GeneralResources.Warning32;
		}

		public Label ErrorLabel {
			get {
				return this.errorLabel;
			}
		}

		public SearchTextBox JumpToFolderTextBox {
			get {
				return this.jumpToFolderTextBox;
			}
		}

		public LoadingIndicator LoadingIndicator {
			get {
				return this.loadingIndicator;
			}
		}

		public EnhancedTreeView FolderTreeView {
			get {
				return this.folderTreeView;
			}
		}

		public HighlightablePanel FolderTreeViewContainer {
			get {
				return this.treeViewContainer;
			}
		}
	}
}
