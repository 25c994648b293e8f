/*
 * Turns drags onto the Box.net folder tree into uploads. While the account is signed in,
 * drag-enter and drag-over show a copy effect only over a folder node. A drop hands the files,
 * Outlook mails or mail attachments to the upload controller for that folder. Init hooks the three
 * tree events and Dispose unhooks them, so drops are handled only between the two calls. The
 * upload itself is queued with BeginInvoke on the sidebar and runs after the drop handler has
 * returned.
 */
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
    /// Files, Outlook mails and mail attachments dropped on a folder of the Box.net tree are uploaded into that folder.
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
            // DragEnter and DragOver share one handler, so the effect is set on entering the tree
            // and again on every move.
            _treeView.DragEnter += OnDragOver;
            _treeView.DragOver += OnDragOver;
            _treeView.DragDrop += OnDragDrop;
        }

        public override void Dispose()
        {
            // The Disposed guard keeps a second Dispose from unhooking again, while base.Dispose
            // still runs each time.
            if (!Disposed)
            {
                _treeView.DragEnter -= OnDragOver;
                _treeView.DragOver -= OnDragOver;
                _treeView.DragDrop -= OnDragDrop;
            }
            base.Dispose();
        }

        /// <summary>
        /// The folder under the cursor, when the drag holds files, Outlook mails or mail attachments and the
        /// account is signed in.
        /// </summary>
        private BoxnetFolder GetTarget(DragEventArgs e)
        {
            // Only these three data kinds are uploadable; any other data, or a missing sign-in
            // token, yields no target.
            bool upload = DragDropHelper.IsFileDrop(e.Data) || DragDropHelper.IsOutlookEmailDrop(e.Data) || DragDropHelper.IsOutlookAttachmentDrop(e.Data);
            if (_authenticationController.AuthToken == null || !upload)
            {
                return null;
            }
            // The drag position is in screen coordinates, so it is converted to tree-client
            // coordinates before hit-testing. A node whose Tag is not a BoxnetFolder yields null.
            TreeNode node = _treeView.GetNodeAt(_treeView.PointToClient(new Point(e.X, e.Y)));
            return node == null ? null : node.Tag as BoxnetFolder;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effect = GetTarget(e) != null ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // The target is checked again at drop time, since the sign-in or cursor position may
            // differ from the last drag-over.
            BoxnetFolder folder = GetTarget(e);
            if (folder == null)
            {
                return;
            }
            MethodInvoker upload;
            if (DragDropHelper.IsFileDrop(e.Data))
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                // A missing or empty file list ends the drop without opening the upload dialog.
                if (files == null || files.Length == 0)
                {
                    return;
                }
                upload = () => _uploadController.Upload(View.Sidebar, folder, new List<string>(files), null);
            }
            else if (DragDropHelper.IsOutlookEmailDrop(e.Data))
            {
                // The mail items are read from Outlook inside the delegate, so they are fetched
                // when the queued upload runs, not during the drop.
                upload = () => _uploadController.Upload(View.Sidebar, folder, OutlookAccessorHelper.Instance.GetMailItems(), null);
            }
            else
            {
                // The attachments are saved while the drop's data is still there.
                IList<MailAttachment> attachments = DragDropHelper.ConvertOutlookAttachmentDrop(e.Data);
                upload = () => _uploadController.Upload(View.Sidebar, folder, attachments, null);
            }
            // The upload dialog is shown after the drop event has returned.
            View.Sidebar.BeginInvoke(upload);
        }
    }
}
