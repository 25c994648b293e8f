using Teldera.Plugin.Uploader;
using Teldera.Entities;
using Peldetix.Roughneck.Entities;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// Stores a file that is going to be uploaded to Roughneck.
    /// </summary>
    public class UploadItem : BaseUploadItem
    {
        /// <summary>
        /// The type of the parent.
        /// </summary>
        private AttachmentParentType m_ParentType;

        /// <summary>
        /// The Id of the parent.
        /// </summary>
        private int m_ParentId;

        /// <summary>
        /// The item representing the destination.
        /// </summary>
        private Item m_RelatedFileItem;

        /// <summary>
        /// The description.
        /// </summary>
        private string m_Description;

        /// <summary>
        /// The related account.
        /// </summary>
        private string m_RelatedAccount;

        /// <summary>
        /// Gets or sets the type of the parent.
        /// </summary>
        /// <value>The type of the parent.</value>
        public AttachmentParentType ParentType
        {
            // Used only when RelatedFileItem is null, to tell the service what kind of parent the
            // new attachment belongs to.
            get
            {
                return m_ParentType;
            }

            set
            {
                m_ParentType = value;
            }
        }

        /// <summary>
        /// Gets or sets the Id of the parent.
        /// </summary>
        /// <value>The parent Id.</value>
        public int ParentId
        {
            // The parent id pairs with ParentType; both are ignored when an existing file is being
            // overwritten.
            get
            {
                return m_ParentId;
            }

            set
            {
                m_ParentId = value;
            }
        }

        /// <summary>
        /// Gets or sets the item representing the destination.
        /// </summary>
        /// <value>The item representing the destination.</value>
        public Item RelatedFileItem
        {
            // When set, the upload overwrites this existing attachment instead of creating a new
            // one.
            get
            {
                return m_RelatedFileItem;
            }

            set
            {
                m_RelatedFileItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            // Sent to the service as the attachment description; the dialog does not allow upload
            // while it is empty for a checked row.
            get
            {
                return m_Description;
            }

            set
            {
                m_Description = value;
            }
        }

        /// <summary>
        /// Gets or sets the related account.
        /// </summary>
        /// <value>The related account.</value>
        public string RelatedAccount
        {
            // Selects the authentication token for the upload and forms part of the indexed item
            // id.
            get
            {
                return m_RelatedAccount;
            }

            set
            {
                m_RelatedAccount = value;
            }
        }
    }
}
