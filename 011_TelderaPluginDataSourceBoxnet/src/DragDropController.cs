using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Files dropped on a folder of the Box.net tree are uploaded into that folder.
    /// </summary>
    public class DragDropController : BaseController
    {
        public const string NAME = "Boxnet.DragDropController";

        private readonly UploadController _uploadController;
        private readonly EnhancedTreeView _treeView;
        private readonly AuthenticationController _authenticationController;
        private readonly Crawler _crawler;

        public DragDropController(UploadController uploadController, EnhancedTreeView treeView,
                                  AuthenticationController authenticationController, Crawler crawler)
            : base(NAME)
        {
            ArgumentValidator.ValidateNotNull(uploadController, "uploadController");
            ArgumentValidator.ValidateNotNull(treeView, "treeView");
            ArgumentValidator.ValidateNotNull(authenticationController, "authenticationController");
            _uploadController = uploadController;
            _treeView = treeView;
            _authenticationController = authenticationController;
            _crawler = crawler;
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            _treeView.DragEnter += OnDragOver;
            _treeView.DragOver += OnDragOver;
            _treeView.DragDrop += OnDragDrop;
        }

        public override void Dispose()
        {
            if (!Disposed)
            {
                _treeView.DragEnter -= OnDragOver;
                _treeView.DragOver -= OnDragOver;
                _treeView.DragDrop -= OnDragDrop;
            }
            base.Dispose();
        }

        /// <summary>
        /// The folder under the cursor, when the drag holds files and the account is signed in.
        /// </summary>
        private BoxnetFolder GetTarget(DragEventArgs e)
        {
            if (_authenticationController.AuthToken == null || !e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return null;
            }
            TreeNode node = _treeView.GetNodeAt(_treeView.PointToClient(new Point(e.X, e.Y)));
            return node == null ? null : node.Tag as BoxnetFolder;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effect = GetTarget(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            BoxnetFolder folder = GetTarget(e);
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (folder == null || files == null || files.Length == 0)
            {
                return;
            }
            // The upload dialog is shown after the drop event has returned.
            View.Sidebar.BeginInvoke((MethodInvoker)(() => _uploadController.Upload(View.Sidebar, folder, new List<string>(files), null)));
        }
    }
}
