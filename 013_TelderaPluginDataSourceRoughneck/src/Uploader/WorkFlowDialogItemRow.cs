using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;
using Teldera.Plugin.DataSource.Roughneck.Data;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// A panel which adds and keeps track of a WorkFlowItemRow and its controls.
    /// </summary>
    public class WorkFlowDialogItemRow : BaseWorkFlowDialogItemRow
    {
        /// <summary>
        /// Controls used by this row.
        /// </summary>
        private readonly WorkFlowDialogItemRowControls m_RowControls = new WorkFlowDialogItemRowControls();

        /// <summary>
        /// The item representing the source.
        /// </summary>
        private readonly UploadItem m_UploadItem;

        /// <summary>
        /// Handlers of the <see cref="DescriptionChanged"/> event.
        /// </summary>
        private EventHandler m_DescriptionChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkFlowDialogItemRow"/> class.
        /// </summary>
        /// <param name="destinationItem">The destination item.</param>
        /// <param name="path">The path.</param>
        /// <param name="deleteOnCompletion">if set to <see langword="true"/> delete the file upon completion.</param>
        public WorkFlowDialogItemRow(RoughneckItem destinationItem, string path, bool deleteOnCompletion)
        {
            // The path must be neither null nor empty, since the file name and default description
            // come from it.
            ArgumentValidator.ValidateNotNull(destinationItem, "destinationItem");
            ArgumentValidator.ValidateNotNullAndEmpty(path, "path");

            // Subscribed before the text is set below, but no handler is attached to
            // DescriptionChanged yet, so that first change reaches nobody.
            m_RowControls.DescriptionTextBox.TextChanged += NotifyDescriptionChanged;

            // Set upload item fields
            var uploadItem = new UploadItem();
            uploadItem.RelatedAccount = destinationItem.RelatedAccount;
            uploadItem.Destination = destinationItem.DisplayText;
            // Allows the upload to be cancelled, which is how the Uploader's cancel handler gets
            // invoked.
            uploadItem.CanBeCancelled = true;
            uploadItem.Path = path;
            uploadItem.DeleteOnCompletion = deleteOnCompletion;
            uploadItem.ParentType = destinationItem.Type;
            uploadItem.ParentId = destinationItem.Id;

            // Initialize fields
            m_UploadItem = uploadItem;
            Upload.Text = Path.GetFileName(path);
            Name.Text = Upload.Text;
            // The default description is the file name without extension, for example "report" for
            // "C:\\x\\report.pdf", so a new row starts out valid.
            m_RowControls.DescriptionTextBox.Text = Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Occurs when the file description changes.
        /// </summary>
        public event EventHandler DescriptionChanged
        {
            add { m_DescriptionChanged += value; }
            remove { m_DescriptionChanged -= value; }
        }

        /// <summary>
        /// Gets the controls this row uses.
        /// </summary>
        /// <value>The row controls.</value>
        public WorkFlowDialogItemRowControls RowControls
        {
            get
            {
                return m_RowControls;
            }
        }

        /// <summary>
        /// Gets the controls to add to the panel.
        /// </summary>
        /// <value>The controls.</value>
        public override IList<Control> Controls
        {
            get
            {
                IList<Control> controls = base.Controls;

                m_RowControls.AddControls(controls);

                return controls;
            }
        }

        /// <summary>
        /// Gets the subclass version of the upload item.
        /// </summary>
        /// <returns>An UploadItem subclass instance.</returns>
        protected override BaseUploadItem GetUploadItem()
        {
            // The name and description are read from the controls only at this point, so edits
            // made before upload are the ones that get sent.
            m_UploadItem.Name = Name.Text;
            m_UploadItem.Description = m_RowControls.DescriptionTextBox.Text;

            return m_UploadItem;
        }

        /// <summary>
        /// Notifies the description changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void NotifyDescriptionChanged(object sender, EventArgs e)
        {
            OnDescriptionChanged();
        }

        /// <summary>
        /// Raises the <see cref="DescriptionChanged"/> event.
        /// </summary>
        private void OnDescriptionChanged()
        {
            // Handlers are invoked through the backing field; with no subscribers nothing is
            // raised.
            if (m_DescriptionChanged != null)
            {
                m_DescriptionChanged(this, new EventArgs());
            }
        }
    }
}
