using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Plugin.Uploader;
using Teldera.Plugin.DataSource.Roughneck.Data;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// A controller that creates and shows the workflow dialog and keeps track of it.
    /// </summary>
    public class WorkFlowDialogController : BaseWorkFlowDialogController
    {
        /// <summary>
        /// Definitions of columns.
        /// </summary>
        private static readonly ColumnStyle[] ColumnDefinitions = new[]
                                                                      {
                                                                          new ColumnStyle(SizeType.Percent, 25f), new ColumnStyle(SizeType.Percent, 20f), new ColumnStyle(SizeType.Percent, 20f), 
                                                                      };

        /// <summary>
        /// The default window location.
        /// </summary>
        private static readonly Rectangle DefaultBounds = new Rectangle(300, 300, 0, 0);

        /// <summary>
        /// The item representing the destination.
        /// </summary>
        private readonly RoughneckItem m_DestinationItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkFlowDialogController"/> class.
        /// </summary>
        /// <param name="dataStoreManager">The data store manager.</param>
        /// <param name="destinationItem">The destination item.</param>
        public WorkFlowDialogController(DataStoreManager dataStoreManager, RoughneckItem destinationItem)
            : base(dataStoreManager, GetDefaultBounds(dataStoreManager))
        {
            // Base construction runs first, so a null destination is only rejected after the
            // dialog exists.
            ArgumentValidator.ValidateNotNull(destinationItem, "destinationItem");

            m_DestinationItem = destinationItem;

            Dialog.Text = "Roughneck upload";
        }

        /// <summary>
        /// Gets the default window bounds.
        /// </summary>
        /// <param name="dataStoreManager">The data store manager.</param>
        /// <returns>The default window bounds.</returns>
        private static Rectangle GetDefaultBounds(DataStoreManager dataStoreManager)
        {
            // Uses the bounds saved by Dispose when there are any, otherwise a fixed position with
            // zero size.
            Rectangle bounds = DefaultBounds;
            if (dataStoreManager.UserData.IsUserDataStored(UserDataKeys.UploadFormBounds))
            {
                bounds = (Rectangle)dataStoreManager.UserData.GetUserData(UserDataKeys.UploadFormBounds);
            }

            return bounds;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            // The bounds are stored before the base disposes the dialog, since Dialog.Bounds must
            // still be readable.
            DataStoreManager.UserData.SetUserData(UserDataKeys.UploadFormBounds, Dialog.Bounds);

            base.Dispose();
        }

        /// <summary>
        /// Initializes the table.
        /// </summary>
        /// <param name="table">The table panel.</param>
        protected override void InitializeTable(TableLayoutPanel table)
        {
            // Setup column count and styles (based on definitions)
            table.ColumnCount = ColumnDefinitions.Length;
            // Existing styles are cleared so that the count of styles matches ColumnCount exactly.
            table.ColumnStyles.Clear();
            for (int i = 0; i < ColumnDefinitions.Length; i++)
            {
                // A new ColumnStyle is built per table because a style instance belongs to one
                // table and cannot be shared.
                table.ColumnStyles.Add(new ColumnStyle(ColumnDefinitions[i].SizeType, ColumnDefinitions[i].Width));
            }
        }

        /// <summary>
        /// Updates the state of Upload  button.
        /// </summary>
        protected override void UpdateUploadButtonState()
        {
            // The base decides first; this method only ever narrows the result and never enables a
            // button the base disabled.
            base.UpdateUploadButtonState();

            // Each row is cast to WorkFlowDialogItemRow, so every row must come from the Create
            // methods of this controller.
            if (Dialog.UploadBtn.Enabled)
            {
                // Only enable the button if all rows have their description set on those that are going to be uploaded
                bool enableUpload = true;
                WorkFlowDialogItemRow itemRow;
                foreach (BaseWorkFlowDialogItemRow baseItemRow in ItemRows)
                {
                    itemRow = (WorkFlowDialogItemRow)baseItemRow;

                    // Check the validity of the row
                    if (itemRow.Upload.Checked && StringUtility.IsNullOrEmpty(itemRow.RowControls.DescriptionTextBox.Text))
                    {
                        enableUpload = false;
                        break;
                    }
                }

                Dialog.UploadBtn.Enabled = enableUpload;
            }
        }

        /// <summary>
        /// Creates the header row.
        /// </summary>
        /// <returns>The row.</returns>
        protected override BaseWorkFlowDialogHeaderRow CreateHeaderRow()
        {
            return new WorkFlowDialogHeaderRow();
        }

        /// <summary>
        /// Creates the common row.
        /// </summary>
        /// <param name="itemRows">The item rows.</param>
        /// <returns>
        /// The row.
        /// </returns>
        protected override BaseWorkFlowDialogCommonRow CreateCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows)
        {
            WorkFlowDialogCommonRow row = new WorkFlowDialogCommonRow(itemRows);

            return row;
        }

        /// <summary>
        /// Creates the item row for file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>The row.</returns>
        protected override BaseWorkFlowDialogItemRow CreateItemRowForFile(string filename)
        {
            WorkFlowDialogItemRow row = new WorkFlowDialogItemRow(m_DestinationItem, filename, false);

            InitItemRow(row);

            return row;
        }

        /// <summary>
        /// Creates the item row for email.
        /// </summary>
        /// <param name="mailItem">The mail item info.</param>
        /// <returns>The row.</returns>
        protected override BaseWorkFlowDialogItemRow CreateItemRowForEmail(MailItemInfo mailItem)
        {
            // E-mail and attachment files are passed with deleteOnCompletion set, so their files
            // are removed after the upload, whereas plain files are kept.
            WorkFlowDialogItemRow row = new WorkFlowDialogItemRow(m_DestinationItem, mailItem.Filename, true);

            InitItemRow(row);

            return row;
        }

        /// <summary>
        /// Creates the item row for attachment.
        /// </summary>
        /// <param name="attachment">The mail attachment.</param>
        /// <returns>The row.</returns>
        protected override BaseWorkFlowDialogItemRow CreateItemRowForAttachment(MailAttachment attachment)
        {
            WorkFlowDialogItemRow row = new WorkFlowDialogItemRow(m_DestinationItem, attachment.ActualFilename, true);

            InitItemRow(row);

            return row;
        }

        /// <summary>
        /// Initializes the item row.
        /// </summary>
        /// <param name="row">The row.</param>
        protected override void InitItemRow(BaseWorkFlowDialogItemRow row)
        {
            base.InitItemRow(row);

            WorkFlowDialogItemRow itemRow = (WorkFlowDialogItemRow)row;

            // Rechecks the upload button on every keystroke in the row's description box.
            itemRow.DescriptionChanged += delegate
                                              {
                                                  UpdateUploadButtonState();
                                              };
        }
    }
}
