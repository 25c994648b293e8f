/*
 * Holds one equipment record from the Roughneck data source as plain properties on top of
 * RoughneckRecord, which supplies Id, RelatedAccount and the searchable fields. GetObjectData
 * first lets the base write its entries and then adds thirteen named values. The serialization
 * constructor mirrors this: the base loads first, then each of the same thirteen names is read
 * inside its own catch-all try. A missing or unreadable entry therefore leaves that property at
 * its default, such as 0, null, false or DateTime.MinValue.
 */
using System;
using System.Text;
using Teldera.Search;
using System.Runtime.Serialization;
using Teldera.Entities;

namespace Teldera.Plugin.DataSource.Roughneck.Data
{
    /// <summary>
    /// Does not override SearchableFields, so the equipment can be searched by the base record's Id
    /// and RelatedAccount only.
    /// </summary>
    [Serializable]
    public class EquipmentLocal : RoughneckRecord
    {

        #region Public Methods

        /// <summary>
        /// Base entries go first so the base serialization constructor finds Id and RelatedAccount
        /// before this class reads its own names.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BaseId", BaseId);
            info.AddValue("LocationId", LocationId);
            info.AddValue("Description", Description);
            info.AddValue("ANumber", ANumber);
            info.AddValue("PrnNumber", PrnNumber);
            info.AddValue("SerialNumber", SerialNumber);
            info.AddValue("FieldTagNumber", FieldTagNumber);
            info.AddValue("CompanyId", CompanyId);
            info.AddValue("CreationContactId", CreationContactId);
            info.AddValue("IsDraft", IsDraft);
            info.AddValue("Modified", Modified);
            info.AddValue("StatusId", StatusId);
            info.AddValue("Status", Status);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each property below is a plain wrapper over its private field, with no validation or
        /// change tracking.
        /// </summary>
        int baseId;

        public int BaseId
        {
            get { return baseId; }
            set { baseId = value; }
        }

        int locationId;

        public int LocationId
        {
            get { return locationId; }
            set { locationId = value; }
        }

        string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        int anumber;

        public int ANumber
        {
            get { return anumber; }
            set { anumber = value; }
        }
        string prnNumber;

        public string PrnNumber
        {
            get { return prnNumber; }
            set { prnNumber = value; }
        }
        string serialNumber;

        public string SerialNumber
        {
            get { return serialNumber; }
            set { serialNumber = value; }
        }
        string fieldTagNumber;

        public string FieldTagNumber
        {
            get { return fieldTagNumber; }
            set { fieldTagNumber = value; }
        }
        int creationContactId;

        public int CreationContactId
        {
            get { return creationContactId; }
            set { creationContactId = value; }
        }
        int companyId;

        public int CompanyId
        {
            get { return companyId; }
            set { companyId = value; }
        }
        bool isDraft;

        public bool IsDraft
        {
            get { return isDraft; }
            set { isDraft = value; }
        }
        /// <summary>
        /// Not nullable, so a record never given a time, or one loaded without a "Modified" entry,
        /// reports DateTime.MinValue.
        /// </summary>
        DateTime modified;

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
        }
        int statusId;

        public int StatusId
        {
            get { return statusId; }
            set { statusId = value; }
        }
        string status;

        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        #endregion


        /// <summary>
        /// Leaves every property at its default; callers fill the values through the setters.
        /// </summary>
        public EquipmentLocal()
        {


        }

        #region Serialziation
        /// <summary>
        /// Runs after the base constructor has loaded Id and RelatedAccount, then restores each
        /// property by name.
        /// </summary>
        protected EquipmentLocal(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                // The empty catch swallows every exception type, not only missing-entry errors, so
                // a value of the wrong kind is also skipped silently.
                BaseId = info.GetInt32("BaseId");
            }
            catch { }

            try
            {
                LocationId = info.GetInt32("LocationId");
            }
            catch { }

            try
            {
                Description = info.GetString("Description");
            }
            catch { }

            try
            {
                ANumber = info.GetInt32("ANumber");
            }
            catch { }

            try
            {
                PrnNumber = info.GetString("PrnNumber");
            }
            catch { }

            try
            {
                SerialNumber = info.GetString("SerialNumber");
            }
            catch { }

            try
            {
                FieldTagNumber = info.GetString("FieldTagNumber");
            }
            catch { }

            try
            {
                CreationContactId = info.GetInt32("CreationContactId");
            }
            catch { }

            try
            {
                CompanyId = info.GetInt32("CompanyId");
            }
            catch { }

            try
            {
                IsDraft = info.GetBoolean("IsDraft");
            }
            catch { }

            try
            {
                // On failure Modified keeps DateTime.MinValue rather than becoming null.
                Modified = info.GetDateTime("Modified");
            }
            catch { }

            try
            {
                StatusId = info.GetInt32("StatusId");
            }
            catch { }

            try
            {
                Status = info.GetString("Status");
            }

            catch { }
        }
        #endregion
    }
}
