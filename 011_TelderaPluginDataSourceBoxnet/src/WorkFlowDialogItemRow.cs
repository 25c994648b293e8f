/*
 * One dialog row for a single upload source: a plain file, an e-mail attachment or a mail item.
 * All three public constructors chain to the private one, which checks its arguments, strips
 * forbidden characters from the file name, shows the folder path and picks the conflict tooltip.
 * Attachment and mail rows get DeleteOnCompletion set and, when a sender is known, have it
 * pre-filled as a tag. Changing the folder, or entering a valid name, raises
 * DestinationPathChanged. GetUploadItem turns the row's current control values into an UploadItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.Uploader;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class WorkFlowDialogItemRow : BaseWorkFlowDialogItemRow
    {
        readonly WorkFlowDialogItemRowControls _rowControls = new WorkFlowDialogItemRowControls();

        readonly string _filePath;
        readonly bool _deleteOnCompletion;

        private BoxnetFolder _boxnetFolder;
        private EventHandler _destinationPathChanged;

        private WorkFlowDialogItemRow(string filePath, BoxnetFolder folder, IList<string> allTags, bool deleteOnCompletion, ToolTip toolTip)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(filePath, "Filename");
            ArgumentValidator.ValidateNotNull(folder, "Folder");
            ArgumentValidator.ValidateNotNull(toolTip, "ToolTip");

            _filePath = filePath;
            _deleteOnCompletion = deleteOnCompletion; 
            _boxnetFolder = folder;

            // For example, 'a:b?.txt' becomes 'ab.txt'.
            Name.Text = RemoveIllegalNames(Path.GetFileName(filePath));
            // The folder with Id 0 shows as just '/'; any other folder shows as its full path
            // followed by '/'.
            _rowControls.FolderTextBox.Text = (folder.Id != 0 ? folder.GetFullPath() : string.Empty) + "/";

            _rowControls.TagsTextBox.AllChoices = allTags;

            toolTip.SetToolTip(_rowControls.NameConflictLabel,
                               FileUtility.IsFolder(filePath)
                                    ? Resources.PhraseConflictFolder
                                    : Resources.PhraseConflictFile);

            // Subscribed last, so the name assigned above doesn't trigger the handler.
            Name.TextChanged += Name_TextChanged;
        }

        public WorkFlowDialogItemRow(string path, BoxnetFolder folder, IList<string> allTags, ToolTip toolTip)
            : this(path, folder, allTags, false, toolTip)
        {
            // A plain file's display text is its file name.
            Upload.Text = Path.GetFileName(path);
        }

        public WorkFlowDialogItemRow(MailAttachment attachment, BoxnetFolder folder, IList<string> allTags, ToolTip toolTip)
            : this(attachment.ActualFilename, folder, allTags, true, toolTip)
        {
            // The subject is appended in parentheses only when the attachment has one.
            Upload.Text = String.IsNullOrEmpty(attachment.EmailSubject)
                                      ? attachment.OriginalName
                                      : String.Format("{0} (from {1})", attachment.OriginalName,
                                                      attachment.EmailSubject);

            if (attachment.EmailSender != null)
                _rowControls.TagsTextBox.SetTextSilent(attachment.EmailSender);
        }

        public WorkFlowDialogItemRow(MailItemInfo mailItem, BoxnetFolder folder, IList<string> allTags, ToolTip toolTip)
            : this(mailItem.Filename, folder, allTags, true, toolTip)
        {
            Upload.Text = mailItem.Subject;

            if (mailItem.SenderEmailAddress != null)
                _rowControls.TagsTextBox.SetTextSilent(mailItem.SenderEmailAddress);
        }

        /// <summary>
        /// Drops each of the nine characters \ / : * ? " &lt; &gt; | and keeps all other characters
        /// in their order.
        /// </summary>
        private static string RemoveIllegalNames(string name)
        {
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                const string ILLEGAL_NAME_CHARS = @"\/:*?""<>|";
                if (ILLEGAL_NAME_CHARS.IndexOf(c) < 0)
                    sb.Append(c);
            }

            return sb.ToString();
        }

        public event EventHandler DestinationPathChanged
        {
            add { _destinationPathChanged = (EventHandler) Delegate.Combine(_destinationPathChanged, value); }
            remove { _destinationPathChanged = (EventHandler) Delegate.Remove(_destinationPathChanged, value); }
        }

        public override IList<Control> Controls
        {
            get
            {
                IList<Control> result = base.Controls;
                _rowControls.AddControls(result);
                return result;
            }
        }

        public WorkFlowDialogItemRowControls RowControls
        {
            get { return _rowControls; }
        }

        public BoxnetFolder Folder
        {
            get { return _boxnetFolder; }

            set
            {
                ArgumentValidator.ValidateNotNull(value, "Folder");
                _boxnetFolder = value;
                // Uses the same formatting as the constructor, and the event is raised after the
                // text is updated so listeners read the new path.
                _rowControls.FolderTextBox.Text = (_boxnetFolder.Id != 0 ? _boxnetFolder.GetFullPath() : string.Empty) + "/";
                OnDestinationPathChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the controls' values at call time. TAGS_SEPARATOR is split as separate characters,
        /// so ',' and ' ' each split on their own and empty pieces are dropped: 'alpha, beta,gamma'
        /// yields alpha, beta and gamma.
        /// </summary>
        protected override BaseUploadItem GetUploadItem()
        {
            var itemFolder = new UploadItem
                                 {
                                     Path = _filePath,
                                     Name = Name.Text,
                                     Destination = _rowControls.FolderTextBox.Text,
                                     CanBeCancelled = true,
                                     DeleteOnCompletion = _deleteOnCompletion,
                                     Description = _rowControls.DescriptionTextBox.Text,
                                     FolderId = _boxnetFolder.Id,
                                     TagNames = new List<string>(_rowControls.TagsTextBox.Text.Split(WorkFlowDialogItemRowControls.TAGS_SEPARATOR.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                 };
            return itemFolder;
        }

        protected virtual void OnDestinationPathChanged(EventArgs e)
        {
            // A null EventArgs is rejected before any handler runs.
            ArgumentValidator.ValidateNotNull(e, "e");
            if (_destinationPathChanged != null)
                _destinationPathChanged(this, e);
        }

        /// <summary>
        /// A clean name raises DestinationPathChanged. Otherwise the user is warned and the name is
        /// reset to the stripped text, which fires TextChanged again and takes the clean branch
        /// that time; for example, 'x*y' becomes 'xy'.
        /// </summary>
        private void Name_TextChanged(object sender, EventArgs e)
        {
            string newName = RemoveIllegalNames(Name.Text);

            if (newName == Name.Text)
            {
                OnDestinationPathChanged(EventArgs.Empty);
                return;
            }

            MessageBox.Show(Name.FindForm(), Resources.MessageInvalidFileName, Resources.TitleInvalidFileName);
            Name.Text = newName;
        }
    }
}
