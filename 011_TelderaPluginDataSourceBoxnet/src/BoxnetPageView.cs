/*
 * Sidebar page control for Boxnet that exposes its child controls publicly so other code can drive
 * them: a jump-to text box, a folder tree inside a highlightable panel, a loading indicator and an
 * error label. The constructor builds the layout, then applies icons from shared resources.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet {
    public partial class BoxnetPageView : UserControl {
        public BoxnetPageView() {
            InitializeComponent();

            // These settings must follow InitializeComponent, which creates the controls they
            // touch.
            JumpToFolderTextBox.ClearSearchIconLabel.Visible = false;
            ((IconTextBox) JumpToFolderTextBox.GhostIconTextBox).IconImage = GeneralResources.Search;
            ErrorLabel.Image = GeneralResources.Warning32;
        }

        public SearchTextBox JumpToFolderTextBox { get; private set; }

        public Label ErrorLabel { get; private set; }

        public LoadingIndicator LoadingIndicator { get; private set; }

        public EnhancedTreeView FolderTreeView { get; private set; }

        public HighlightablePanel FolderTreeViewContainer { get; private set; }

        /// <summary>
        /// Disposes the designer container when it exists, then lets the base class release the
        /// child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
    }
}
