/*
 * Holds the crawl state kept for one related account: when locations, equipment, work orders and
 * attachments were last imported, the last crawl error and a success flag, and three authorization
 * settings for changing attachments on each parent kind. As a Record, it is found in search only
 * by its account, because SearchableFields holds just that value. GetObjectData writes each field
 * under a fixed name, and the protected serialization constructor reads each name back in its own
 * try block. Some stored names differ from the property names, such as "CachedLocationDateTime"
 * and "LastCrawlMessage".
 */
using System;
using System.Text;
using Teldera.Entities;
using System.Runtime.Serialization;
using Teldera.Search;
using Peldetix.Roughneck.Entities;

namespace Teldera.Plugin.DataSource.Roughneck
{
    /// <summary>
    /// The names written in GetObjectData and read in the serialization constructor must match
    /// exactly, or the value is silently left at its default on load.
    /// </summary>
    [Serializable]
    public class CrawlerData : Record
    {
        #region Constructors

        /// <summary>
        /// This constructor or the serialization constructor is the only place that can set the
        /// account, since the field is readonly and has no setter.
        /// </summary>
        public CrawlerData(string relatedAccount)
        {
            this.relatedAccount = relatedAccount;
        }

        /// <summary>
        /// Leaves relatedAccount null, so SearchableFields then returns a one-element array holding
        /// null.
        /// </summary>
        public CrawlerData()
        {
        }


        #endregion


        #region Public Properties


        /// <summary>
        /// Starts as null and stays null after deserialization when no "CachedLocationDateTime"
        /// entry is found.
        /// </summary>
        public DateTime? LastImportedLocationDateTime
        {
            get
            {
                return lastImportedLocationDateTime;
            }
            set
            {
                lastImportedLocationDateTime = value;
            }
        }


        /// <summary>
        /// Stored under the name "CachedEquipmentDateTime" and, like the other timestamps, null
        /// until assigned.
        /// </summary>
        public DateTime? LastImportedEquipmentDateTime
        {
            get
            {
                return lastImportedEquipmentDateTime;
            }
            set
            {
                lastImportedEquipmentDateTime = value;

            }
        }

        public DateTime? LastImportedWorkOrderDateTime
        {
            get
            {
                return lastImportedWorkOrderDateTime;
            }
            set
            {
                lastImportedWorkOrderDateTime = value;
            }
        }


        public DateTime? LastImportedAttachmentDateTime
        {
            get
            {
                return lastImportedAttachmentDateTime;
            }
            set
            {
                lastImportedAttachmentDateTime = value;
            }
        }



        /// <summary>
        /// Persisted under the name "LastCrawlMessage", not "LastCrawlError".
        /// </summary>
        public string LastCrawlError
        {
            get
            {

                return lastCrawlError;
            }

            set
            {
                lastCrawlError = value;
            }
        }

        public bool CrawlSuccessful
        {
            get
            {
                return crawlSuccessful;
            }
            set
            {
                crawlSuccessful = value;
            }
        }

        public string RelatedAccount
        {
            get
            {
                return relatedAccount;
            }
        }


        /// <summary>
        /// Builds a new array on each call, holding only the account, so a record with account
        /// "acme" yields ["acme"].
        /// </summary>
        public override string[] SearchableFields
        {
            get
            {
                var fields = new string[1];
                fields[0] = relatedAccount;
                return fields;

            }
        }

        /// <summary>
        /// Each of the three AuthorizationType settings holds the enum's zero value until set or
        /// loaded.
        /// </summary>
        public AuthorizationType ModifyAttachmentInLocation
        {

            get
            {
                return modifyAttachmentInLocation;
            }
            set
            {
                modifyAttachmentInLocation = value;
            }

        }

        public AuthorizationType ModifyAttachmentInEquipment
        {
            get
            {

                return modifyAttachmentInEquipment;
            }
            set
            {
                modifyAttachmentInEquipment = value;

            }
        }

        [DataMember]
        public AuthorizationType ModifyAttachmentInWorkOrder
        {
            get
            {
                return modifyAttachmentInWorkOrder;
            }
            set
            {
                modifyAttachmentInWorkOrder = value;
            }
        }
        #endregion

        #region Private Fields

        private DateTime? lastImportedLocationDateTime = null;
        private DateTime? lastImportedEquipmentDateTime = null;
        private DateTime? lastImportedWorkOrderDateTime = null;
        private DateTime? lastImportedAttachmentDateTime = null;
        private string lastCrawlError;
        private bool crawlSuccessful;
        /// <summary>
        /// Readonly, so it can be assigned only inside a constructor, which includes the
        /// serialization constructor below.
        /// </summary>
        private readonly string relatedAccount;
        private Peldetix.Roughneck.Entities.AuthorizationType modifyAttachmentInLocation;
        private Peldetix.Roughneck.Entities.AuthorizationType modifyAttachmentInEquipment;
        private Peldetix.Roughneck.Entities.AuthorizationType modifyAttachmentInWorkOrder;

        #endregion

        #region Serialziation
        /// <summary>
        /// Each entry is read in a separate try block, so a missing entry leaves only that field at
        /// its default while the rest still load. Only SerializationException, which
        /// SerializationInfo throws when a name is not found, is swallowed, and any other exception
        /// propagates.
        /// </summary>
        protected CrawlerData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

            try
            {
                // The timestamp is read back as a boxed DateTime?, matching how GetObjectData adds
                // the nullable field.
                lastImportedLocationDateTime = (DateTime?)info.GetValue("CachedLocationDateTime", typeof(DateTime?));
            }
            catch (SerializationException)
            {

            }

            try
            {
                lastImportedEquipmentDateTime = (DateTime?)info.GetValue("CachedEquipmentDateTime", typeof(DateTime?));
            }
            catch (SerializationException)
            {

            }

            try
            {
                lastImportedWorkOrderDateTime =
                         (DateTime?)info.GetValue("CachedWorkOrderDateTime", typeof(DateTime?));
            }
            catch (SerializationException)
            {

            }


            try
            {
                lastImportedAttachmentDateTime =
                         (DateTime?)info.GetValue("CachedAttachmentDateTime", typeof(DateTime?));
            }
            catch (SerializationException)
            {

            }

            try
            {
                // Loads the error text from "LastCrawlMessage" into lastCrawlError.
                lastCrawlError = info.GetString("LastCrawlMessage");
            }
            catch (SerializationException)
            {

            }

            try
            {
                crawlSuccessful = info.GetBoolean("CrawlSuccessful");
            }
            catch (SerializationException)
            {

            }

            try
            {
                relatedAccount = info.GetString("RelatedAccount");
            }
            catch (SerializationException)
            {

            }

            try
            {
                // Reads the stored enum as an Int32 and casts it back to AuthorizationType.
                modifyAttachmentInLocation =
                    (AuthorizationType)
                        info.GetInt32("ModifyAttachmentInLocation");
            }
            catch (SerializationException)
            {

            }

            try
            {
                modifyAttachmentInEquipment =
                    (AuthorizationType)
                        info.GetInt32("ModifyAttachmentInEquipment");
            }
            catch (SerializationException)
            {

            }

            try
            {
                modifyAttachmentInWorkOrder =
                    (AuthorizationType)
                        info.GetInt32("ModifyAttachmentInWorkOrder");
            }
            catch (SerializationException)
            {

            }
        }
        #endregion

        /// <summary>
        /// Writes the same ten names the serialization constructor reads, so renaming one here
        /// requires the same change there.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("CachedLocationDateTime", lastImportedLocationDateTime);
            info.AddValue("CachedEquipmentDateTime", lastImportedEquipmentDateTime);
            info.AddValue("CachedWorkOrderDateTime", lastImportedWorkOrderDateTime);
            info.AddValue("CachedAttachmentDateTime", lastImportedAttachmentDateTime);
            info.AddValue("LastCrawlMessage", lastCrawlError);
            info.AddValue("CrawlSuccessful", crawlSuccessful);
            info.AddValue("RelatedAccount", relatedAccount);
            // The enum fields are added as enum values and read back through GetInt32 in the
            // constructor.
            info.AddValue("ModifyAttachmentInLocation", modifyAttachmentInLocation);
            info.AddValue("ModifyAttachmentInEquipment", modifyAttachmentInEquipment);
            info.AddValue("ModifyAttachmentInWorkOrder", modifyAttachmentInWorkOrder);

        }

    }
}
