/*
 * Shows the choose-folder dialog and returns the BoxnetFolder the user picks, or null. The
 * constructor links a BoxFolderView to the form's tree and picker, and subscribes to the crawler's
 * FolderUpdated event. ChooseFolder fills the tree from the last crawl when that crawl was of the
 * root. Otherwise it forces a crawl, and FolderStructureManager_FolderUpdated fills the tree when
 * results arrive while the form is visible.
 */
using System;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Resources;
using Teldera.Utility;
using log4net;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class BoxnetChooseFolderController
    {
        #region Fields

        private readonly BoxFolderView _folderView;
        private readonly Crawler _crawler;
        /// <summary>
        /// Created once per controller and shown again on each ChooseFolder call.
        /// </summary>
        private readonly BoxnetChooseFolderForm _form = new BoxnetChooseFolderForm();

        #endregion

        #region Constructor

        public BoxnetChooseFolderController(Crawler crawler)
        {
            ArgumentValidator.ValidateNotNull(crawler, "crawler");

            _crawler = crawler;
            _folderView = new BoxFolderView
            {
                FolderView =
                    _form.FolderTree,
                FolderPickerTextBox =
                    _form.FolderPickerTextBox
            };

            crawler.FolderStructureManager.FolderUpdated += new EventHandler(FolderStructureManager_FolderUpdated);
        }

        #endregion

        #region Public methods

        public BoxnetFolder ChooseFolder(IWin32Window owner)
        {
            // set the form icon
            _form.Icon = GeneralResources.Teldera;
            // hook for form ok action (path must be available / accessable)
            _form.FolderTree.AfterSelect += FolderTree_AfterSelect;
            // Double-clicking a node accepts it, just like pressing OK.
            _form.FolderTree.NodeMouseDoubleClick +=
                (sender, e) =>
                    {
                        _form.DialogResult = DialogResult.OK;
                        _form.Close();
                    };
            // make sure we have data to display
            if (_crawler.LastCrawledFolder != null && (_crawler.LastCrawledFolder.Id == 0))
            {
                _folderView.UpdateFolderTreeView(_crawler.LastCrawledFolder);
                _folderView.FolderView.Focus();
            }
            else
            {
                _crawler.ForceCrawl();
            }

            // select the folder
            if (_form.ShowDialog(owner) == DialogResult.OK && _form.FolderTree.SelectedNode != null)
            {
                // The Tag holds the BoxnetFolder that BoxFolderView attached to the node.
                return (BoxnetFolder)_form.FolderTree.SelectedNode.Tag;
            }

            // default
            return null;
        }

        #endregion

        #region Private methods

        private void FolderTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // OK starts disabled in the designer and is enabled on the first node selection while
            // the tree is visible.
            _form.OkBtn.Enabled = _form.FolderTree.Visible;
        }

        private void FolderStructureManager_FolderUpdated(object sender, EventArgs e)
        {
            if (_crawler.LastCrawledFolder == null)
            {
                return;
            }

            // Updates are ignored while the dialog is hidden; ChooseFolder reloads the tree on the
            // next open.
            if (_folderView.FolderView.FindForm().Visible)
            {
                if (_folderView.FolderView.InvokeRequired)
                {
                    // Crawl events can arrive off the UI thread, so the handler re-posts itself to
                    // the tree view's thread with the same arguments.
                    _folderView.FolderView.BeginInvoke(new EventHandler(FolderStructureManager_FolderUpdated), new object[] {sender, e});
                }
                else
                {
                    // Only a root crawl (Id 0) replaces the tree; updates for other folders are
                    // ignored.
                    if (_crawler.LastCrawledFolder.Id == 0)
                    {
                        _folderView.UpdateFolderTreeView(_crawler.LastCrawledFolder);
                        _folderView.FolderView.Focus();
                    }
                }
            }
        }
        #endregion
    }
}
