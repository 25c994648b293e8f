/*
 * Serves as the abstract base for the Roughneck record kinds, adding a numeric Id and the related
 * account to Record. Both values make up SearchableFields, so every derived record is found by id
 * text or account. GetObjectData writes the Record data and then "Id" and "RelatedAccount". The
 * serialization constructor reads the same two names, each in a try block that swallows any
 * exception, so derived classes can rely on these values being loaded, or left at default, before
 * their own reads run.
 */
using System;
using System.Text;
using Teldera.Search;
using System.Runtime.Serialization;
using Teldera.Utility;
using Teldera.Entities;

namespace Teldera.Plugin.DataSource.Roughneck.Data
{
    /// <summary>
    /// Derived classes call these serialization members first, before adding or reading their own
    /// entries.
    /// </summary>
    public abstract class RoughneckRecord : Record
    {
        #region Constructors

        protected RoughneckRecord()
        {
           

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Id has a public setter and no check, so 0 or a negative value is accepted.
        /// </summary>
        int id;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        string relatedAccount;

        public string RelatedAccount
        {

            get { return relatedAccount; }
            set { relatedAccount = value; }
        }

        /// <summary>
        /// Returns a fresh two-element array each time: Id as text and the account. For example, Id
        /// 42 with account "acme" gives ["42", "acme"], and an unset record gives ["0", null].
        /// </summary>
        public override string[] SearchableFields
        {
            get
            {
                var fields = new string[2];
                fields[0] = Id.ToString();
                fields[1] = RelatedAccount;
                return fields;
            }
        }


        #endregion


        #region Serialziation

        /// <summary>
        /// A failure on either name leaves that property at 0 or null instead of aborting the load
        /// of the derived record.
        /// </summary>
        protected RoughneckRecord(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                Id = info.GetInt32("Id");
            }
            catch (Exception)
            {
            }

            try
            {
                RelatedAccount = info.GetString("RelatedAccount");
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Calls Record's GetObjectData before adding its own two entries, matching the order the
        /// constructor uses to read them.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Id", Id);
            info.AddValue("RelatedAccount", RelatedAccount);
        }
        #endregion
    }
}
