/*
 * Describes one Roughneck item to which an attachment can belong: its id, a link id, the
 * AttachmentParentType, the owning account and the text to show. The values are fixed at
 * construction, and the constructor passes the account and display text to ArgumentValidator
 * before storing anything. Equality and hashing use only Type and Id, so items can be deduplicated
 * in sets or used as dictionary keys regardless of their other fields.
 */
using System;
using Teldera.Search;
using Teldera.Entities;
using Teldera.Utility;
using Peldetix.Roughneck.Entities;

namespace Teldera.Plugin.DataSource.Roughneck.Data
{
    public class RoughneckItem
    {
        #region Constructors

        /// <summary>
        /// id and linkId are stored without any range check; only the two strings are validated.
        /// </summary>
        public RoughneckItem(int id, int linkId, AttachmentParentType type, string relatedAccount, string displayText)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(relatedAccount, "RelatedAccount");
            ArgumentValidator.ValidateNotNullAndEmpty(displayText, "DisplayText");

            this.id = id;
            this.linkId = linkId;
            this.type = type;
            this.relatedAccount = relatedAccount;
            this.displayText = displayText;

        }

        #endregion

        #region Private Fields

        readonly int id;
        readonly int linkId;
        readonly AttachmentParentType type;
        readonly string displayText;
        readonly string relatedAccount;

        #endregion

        #region Public Properties


        public int Id
        {
            get
            {
                return id;
            }
        }

        public int LinkId
        {
            get
            {
                return linkId;
            }
        }

        public AttachmentParentType Type
        {
            get
            {
                return type;
            }
        }

        public string DisplayText
        {
            get
            {
                return displayText;
            }
        }

        public string RelatedAccount
        {
            get
            {
                return relatedAccount;
            }
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Two items are equal when Type and Id match, even if LinkId, RelatedAccount or
        /// DisplayText differ. The is-check also accepts instances of derived classes.
        /// </summary>
        public override bool Equals(Object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || !(obj is RoughneckItem)) return false;
            else return this.Type == ((RoughneckItem)obj).Type && this.Id == ((RoughneckItem)obj).Id;
        }


        /// <summary>
        /// XORs the two hashes, which keeps equal items (same Type and Id) on equal hash codes. For
        /// example, id 5 contributes 5, since an Int32's hash is its own value.
        /// </summary>
        public override int GetHashCode()
        {
            return this.id.GetHashCode() ^ this.Type.GetHashCode();
        }
        #endregion
    }
}
