/*
 * Groups the per-row editing controls used by both item rows and the shared row: a conflict
 * warning label, an auto-complete tag box, a disabled folder box, a folder button and a
 * description box. Clicking the folder box or the button raises ChooseFolderClick with this object
 * as the sender, and the dialog controller uses that sender to find the owning row. AddControls
 * appends the five controls in a fixed order that has to match the table's column layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class WorkFlowDialogItemRowControls
    {
        /// <summary>
        /// Joins words in the tag box and, as a character array, splits the tag text in
        /// GetUploadItem.
        /// </summary>
        public const string TAGS_SEPARATOR = ", ";

        /// <summary>
        /// One static image shared by every row's folder button.
        /// </summary>
        static readonly Image _folderImage = ButtonResources.folder_16x16;

        /// <summary>
        /// Stays hidden until the conflict check finds a clash.
        /// </summary>
        readonly Label _nameConflictLabel = new Label
                                                 {
                                                     Image = GeneralResources.Warning16,
                                                     Dock = DockStyle.Fill,
                                                     Visible = false
                                                 };

        /// <summary>
        /// WordSeparatorPattern matches a comma followed by any amount of whitespace.
        /// </summary>
        readonly AutoCompleteTextBox _tagsTextBox = new AutoCompleteTextBox
                                                        {
                                                            AutoSize = false,
                                                            Dock = DockStyle.Fill,
                                                            DropDownWidth = 300,
                                                            FocusOnMouseEnter = false,
                                                            MultiWordMode = true,
                                                            WordSeparator = TAGS_SEPARATOR,
                                                            WordSeparatorPattern = @",\s*"
                                                        };

        /// <summary>
        /// Disabled, so no path is typed by hand; the Folder setters write its text.
        /// </summary>
        readonly TextBox _folderTextBox = new TextBox
                                              {
                                                  AutoSize = false,
                                                  Dock = DockStyle.Fill,
                                                  Enabled = false
                                              };

        readonly Button _folderImageButton = new Button
                                                 {
                                                     Image = _folderImage,
                                                     Dock = DockStyle.Fill,
                                                     Margin = new Padding(1),
                                                     Cursor = Cursors.Hand
                                                 };

        readonly TextBox _descriptionTextBox = new TextBox
                                                   {
                                                       AutoSize = false,
                                                       Dock = DockStyle.Fill
                                                   };

        private EventHandler _chooseFolderClick;

        public WorkFlowDialogItemRowControls()
        {
            // Both controls route to the same handler.
            _folderTextBox.Click += folderImageButton_Click;
            _folderImageButton.Click += folderImageButton_Click;
        }

        public event EventHandler ChooseFolderClick
        {
            add { _chooseFolderClick = (EventHandler) Delegate.Combine(_chooseFolderClick, value); }
            remove { _chooseFolderClick = (EventHandler) Delegate.Remove(_chooseFolderClick, value); }
        }

        public Label NameConflictLabel
        {
            get { return _nameConflictLabel; }
        }

        public AutoCompleteTextBox TagsTextBox
        {
            get { return _tagsTextBox; }
        }

        public TextBox FolderTextBox
        {
            get { return _folderTextBox; }
        }

        public TextBox DescriptionTextBox
        {
            get { return _descriptionTextBox; }
        }

        /// <summary>
        /// The five controls take consecutive columns in this order: conflict, tags, folder,
        /// button, description. That order matches the header row's placeholders and the
        /// controller's column styles.
        /// </summary>
        public void AddControls(ICollection<Control> controls)
        {
            ArgumentValidator.ValidateNotNull(controls, "controls");

            controls.Add(_nameConflictLabel);
            controls.Add(_tagsTextBox);
            controls.Add(_folderTextBox);
            controls.Add(_folderImageButton);
            controls.Add(_descriptionTextBox);
        }

        protected virtual void OnChooseFolderClick(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            // Handlers receive this controls object as the sender.
            if (_chooseFolderClick != null)
                _chooseFolderClick(this, e);
        }

        private void folderImageButton_Click(object sender, EventArgs e)
        {
            // Raises the event with EventArgs.Empty rather than passing on the click's own
            // arguments.
            OnChooseFolderClick(EventArgs.Empty);
        }
    }
}
