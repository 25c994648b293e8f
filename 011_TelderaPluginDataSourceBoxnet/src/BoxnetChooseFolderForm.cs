/*
 * Dialog shell for choosing a Box.net folder. It exposes the page view's tree, the jump-to-folder
 * text box and the OK and Cancel buttons, so a controller can wire them.
 */
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public partial class BoxnetChooseFolderForm : Form
    {
        #region Fields

        #endregion

        #region Constructor

        public BoxnetChooseFolderForm()
        {
            InitializeComponent();
        }
        
        #endregion
        
        public EnhancedTreeView FolderTree
        {
            get { return _boxnetPageView.FolderTreeView; }
        }

        public AutoCompleteTextBox FolderPickerTextBox
        {
            // The auto-complete box is nested inside the page view's GhostIconTextBox.
            get { return _boxnetPageView.JumpToFolderTextBox.GhostIconTextBox.TextBox; }
        }

        public Button OkBtn
        {
            get { return _okBtn; }
        }

        public Button CancelBtn
        {
            get { return _cancelBtn; }
        }
    }
}
