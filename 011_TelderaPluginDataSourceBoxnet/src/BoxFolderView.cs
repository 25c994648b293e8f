/*
 * Renders a BoxnetFolder hierarchy into an EnhancedTreeView and keeps an AutoCompleteTextBox in
 * step with it. The FolderView setter installs an image list whose keys GetFolderTreeNode uses to
 * pick shared, collaborated, root and cut icons. UpdateFolderTreeView rebuilds the tree from a
 * root folder and then loads every node's full path into the picker. Choosing a completion selects
 * the matching node, and selecting a node clears the ghost text. FolderView must be set before
 * UpdateFolderTreeView is called, and Dispose detaches both handlers and forgets the controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Plugin.CustomResources.Boxnet;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Controls;
using Teldera.Utility;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Provides all the necessary elements for managing the Box.net folder structure.
    /// To use this class, just create a new instance of the class while specifying all needed
    /// arguments (i.e. FolderView, FolderPickerTextBox), and forget about it.
    /// </summary>
    public  class BoxFolderView
    {
        #region Fields

        /// <summary>
        /// Image-list keys for the cut variants, the root globe and folders below a shared folder;
        /// ROOT_NODE_NAME replaces the root folder's own name in the tree.
        /// </summary>
        public const string NORMAL_FOLDER_CUT = "normal_folder_cut";
        public const string SHARED_FOLDER_CUT = "shared_folder_cut";
        public const string SUB_COLLABORATED_FOLDER_CUT = "sub_shared_folder_cut";
        public const string ROOT_NODE_IMAGE_KEY = "root";
        public const string SUB_FOLDER_COLLABORATED = "SubFolderCollaborated";
        public const string ROOT_NODE_NAME = "Box.net";
        private EnhancedTreeView _folderView;
        private AutoCompleteTextBox _folderPickerTextBox;
        private readonly CutCopyPasteController _ccpController;

        #endregion

        #region Constructor

        public BoxFolderView()
        {
            _ccpController = null;
        }

        public BoxFolderView(CutCopyPasteController ccpController)
        {
            _ccpController = ccpController;
        }

        #endregion

        #region Properties

        public EnhancedTreeView FolderView
        {
            get { return _folderView; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");

                _folderView = value;
                _folderView.ImageList = new ImageList();
                _folderView.ImageList.ColorDepth = ColorDepth.Depth32Bit;
                // The plain and shared icons are keyed by bool.ToString(), "False" and "True", so
                // HasCollaborators.ToString() selects the right one directly.
                _folderView.ImageList.Images.Add(false.ToString(), new Icon(BoxnetResources.boxNewIcon, new Size(16, 16)).ToBitmap());
                _folderView.ImageList.Images.Add(true.ToString(), new Icon(BoxnetResources.boxNewSharedIcon, new Size(16, 16)).ToBitmap());
                _folderView.ImageList.Images.Add(ROOT_NODE_IMAGE_KEY, new Icon(BoxnetResources.globe, new Size(16, 16)).ToBitmap());
                _folderView.ImageList.Images.Add(SUB_FOLDER_COLLABORATED, new Icon(BoxnetResources.newSubFolderCollaborated, new Size(16, 16)).ToBitmap());
                // The cut images are built from icons already in the list, so they must be added
                // after those icons.
                _folderView.ImageList.Images.Add(NORMAL_FOLDER_CUT, CutCopyPasteController.GenerateCutImageOverlay(_folderView.ImageList.Images[false.ToString()]));
                _folderView.ImageList.Images.Add(SHARED_FOLDER_CUT, CutCopyPasteController.GenerateCutImageOverlay(_folderView.ImageList.Images[true.ToString()]));
                _folderView.ImageList.Images.Add(SUB_COLLABORATED_FOLDER_CUT, CutCopyPasteController.GenerateCutImageOverlay(_folderView.ImageList.Images[SUB_FOLDER_COLLABORATED]));

                _folderView.AfterSelect += _folderView_AfterSelect;
            }
        }

        public AutoCompleteTextBox FolderPickerTextBox
        {
            get { return _folderPickerTextBox; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");

                _folderPickerTextBox = value;

                _folderPickerTextBox.AutoCompletionDone +=
                    _folderPickerTextBox_AutoCompletionDone;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Not an IDisposable implementation; after it runs, UpdateFolderTreeView throws
        /// InvalidOperationException because the tree view is null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_folderView != null)
                {
                    _folderView.AfterSelect -= _folderView_AfterSelect;
                }

                if (_folderPickerTextBox != null)
                {
                    _folderPickerTextBox.AutoCompletionDone -= _folderPickerTextBox_AutoCompletionDone;
                }
            }
            catch
            {
            }

            _folderView = null;
            _folderPickerTextBox = null;
        }

        public void UpdateFolderTreeView(BoxnetFolder rootFolder)
        {
            if (_folderView == null)
                throw new InvalidOperationException("Please first initialize the data source.");

            ArgumentValidator.ValidateNotNull(rootFolder, "rootFolder");
            
            // create the root node
            TreeNode rootNode = GetFolderTreeNode(rootFolder, false);
            rootNode.Text = ROOT_NODE_NAME;
            rootNode.ImageKey = rootNode.SelectedImageKey = ROOT_NODE_IMAGE_KEY;

            // update tree view
            _folderView.BeginUpdate();
            _folderView.Nodes.Clear();
            _folderView.Nodes.Add(rootNode);
            _folderView.EndUpdate();

            if (_folderPickerTextBox != null)
            {
                // Built after the root joins the tree view, because TreeNode.FullPath depends on
                // that tree view's path separator.
                _folderPickerTextBox.AllChoiceObjects = GetNodeObjectsList(rootNode);
            }
        }

        private TreeNode GetFolderTreeNode(BoxnetFolder folder, bool collaboratedFolder)
        {
            ArgumentValidator.ValidateNotNull(folder, "root");
            
            TreeNode ret = new TreeNode(folder.Name);
            // The cut icons apply only when a controller exists and this folder's Id matches the
            // first entry in its Folders list; later entries are not checked.
            if (_ccpController == null ||
                (_ccpController != null &&
                 (_ccpController.Folders.Count == 0 || _ccpController.Folders[0].Id != folder.Id)))
            {
                // A shared folder gets the "True" icon. An unshared folder below a shared one gets
                // the collaborated-subfolder icon; any other folder gets "False". Example: shared
                // A, then child B and grandchild C, both unshared, gives "True",
                // SubFolderCollaborated and SubFolderCollaborated.
                ret.SelectedImageKey = ret.ImageKey = folder.HasCollaborators.ToString();
                if (!folder.HasCollaborators)
                {
                    if (collaboratedFolder)
                    {
                        ret.SelectedImageKey = ret.ImageKey = SUB_FOLDER_COLLABORATED;
                    }
                }
            }
            else
            {
                ret.SelectedImageKey = ret.ImageKey = folder.HasCollaborators?SHARED_FOLDER_CUT:NORMAL_FOLDER_CUT;
                if (!folder.HasCollaborators)
                {
                    if (collaboratedFolder)
                    {
                        ret.SelectedImageKey = ret.ImageKey = SUB_COLLABORATED_FOLDER_CUT;
                    }
                }
            }
            
            ret.Tag = folder;
            foreach (BoxnetFolder subFolder in folder.SubFolders)
            {
                // Once any ancestor has collaborators, the flag stays true for every descendant
                // below it.
                ret.Nodes.Add(GetFolderTreeNode(subFolder, (folder.HasCollaborators)?true:collaboratedFolder));
            }
            return ret;
        }

        /// <summary>
        /// Returns the node and then, depth-first, all its descendants as choices; each pairs the
        /// node's path with its BoxnetFolder Tag.
        /// </summary>
        private IList<AutoCompleteChoice> GetNodeObjectsList(TreeNode treeNode)
        {
            List<AutoCompleteChoice> temp = new List<AutoCompleteChoice>();
            temp.Add(new AutoCompleteChoice(treeNode.FullPath, treeNode.Tag));
            foreach (TreeNode node in treeNode.Nodes)
            {
                temp.AddRange(GetNodeObjectsList(node));
            }
            return temp;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Compares folders by Id and keeps walking the whole subtree even after a match. When the
        /// node is already selected, AfterSelect would not fire again, so the handler is called
        /// directly.
        /// </summary>
        private void SelectFolder(BoxnetFolder targetFolder, TreeNode currentNode)
        {
            // check if this is the right node
            if ((currentNode.Tag as BoxnetFolder).Id == targetFolder.Id)
            {
                // select this node
                currentNode.EnsureVisible();

                if (_folderView.SelectedNode != currentNode)
                {
                    _folderView.SelectedNode = currentNode;
                }
                else
                {
                    _folderView_AfterSelect(_folderView, new TreeViewEventArgs(currentNode));
                }
            }

            // try select in sub folders
            foreach (TreeNode subNode in currentNode.Nodes)
            {
                SelectFolder(targetFolder, subNode);
            }
        }

        private void _folderView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_folderPickerTextBox != null)
            {
                // The picker sits inside a GhostIconTextBox; clearing its RealText empties the
                // jump-to text after any selection.
                GhostIconTextBox git = _folderPickerTextBox.Parent as GhostIconTextBox;

                if (git != null)
                {
                    git.RealText = string.Empty;
                }
            }
        }

        private void _folderPickerTextBox_AutoCompletionDone(object sender, EventArgs e)
        {
            // The search starts at Nodes[0], so the tree must already be populated when a
            // completion fires.
            SelectFolder(_folderPickerTextBox.CurrentTextObject as BoxnetFolder,
                         _folderView.Nodes[0]);
            _folderView.Focus();
        }
        
        #endregion
    }
}
