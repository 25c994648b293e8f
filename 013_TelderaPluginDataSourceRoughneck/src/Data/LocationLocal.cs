/*
 * Holds one location (well site) record from the Roughneck data source as plain properties on top
 * of RoughneckRecord, which adds Id, RelatedAccount and search by those two values. GetObjectData
 * calls the base and then writes fifteen named values. The serialization constructor lets the base
 * load first, then reads the same fifteen names, each in its own try block that swallows any
 * exception. An absent or unreadable entry simply leaves that property at its default.
 */
using System;
using System.Text;
using Teldera.Search;
using System.Runtime.Serialization;
using Teldera.Entities;

namespace Teldera.Plugin.DataSource.Roughneck.Data
{
    /// <summary>
    /// Inherits SearchableFields from RoughneckRecord, so none of the well, district or contact
    /// fields are searchable here.
    /// </summary>
    [Serializable]
    public class LocationLocal : RoughneckRecord
    {

        #region Public Properties

        /// <summary>
        /// Each property below is a plain wrapper over its field; empty or null strings are stored
        /// as given.
        /// </summary>
        string wellId;

        public string WellId
        {
            get { return wellId; }
            set { wellId = value; }
        }

        string wellIdType;

        public string WellIdType
        {
            get { return wellIdType; }
            set { wellIdType = value; }
        }
        /// <summary>
        /// Non-nullable, so it defaults to DateTime.MinValue when never set or when the "Modified"
        /// entry cannot be read.
        /// </summary>
        DateTime modified;

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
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
        string district;

        public string District
        {
            get { return district; }
            set { district = value; }
        }

        string area;

        public string Area
        {
            get { return area; }
            set { area = value; }
        }
        string field;

        public string Field
        {
            get { return field; }
            set { field = value; }
        }
        string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        string contactName;

        public string ContactName
        {
            get { return contactName; }
            set { contactName = value; }
        }
        string contactPhone;

        public string ContactPhone
        {
            get { return contactPhone; }
            set { contactPhone = value; }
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
        /// <summary>
        /// Stored next to the Type text below, as a numeric id and its display form, and serialized
        /// as two independent entries.
        /// </summary>
        int typeId;

        public int TypeId
        {
            get { return typeId; }
            set { typeId = value; }
        }
        string type;

        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        #endregion

        /// <summary>
        /// Creates an empty location whose properties are then filled through the setters.
        /// </summary>
        public LocationLocal()
        {

        }



        #region Serialziation
        /// <summary>
        /// Entries are looked up by name, so the read order here, with Field before Area, does not
        /// have to follow the write order in GetObjectData.
        /// </summary>
        protected LocationLocal(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                WellId = info.GetString("WellId");
            }
            catch { }

            try
            {
                WellIdType = info.GetString("WellIdType");
            }
            catch { }

            try
            {
                Modified = info.GetDateTime("Modified");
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
                District = info.GetString("District");
            }
            catch { }

            try
            {
                // Like every read in this constructor, a failure here leaves the property at its
                // default and moves on to the next name.
                Field = info.GetString("Field");
            }
            catch { }

            try
            {
                Area = info.GetString("Area");
            }
            catch { }

            try
            {
                Name = info.GetString("Name");
            }
            catch { }

            try
            {
                ContactName = info.GetString("ContactName");
            }
            catch { }

            try
            {
                ContactPhone = info.GetString("ContactPhone");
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


            try
            {
                TypeId = info.GetInt32("TypeId");
            }

            catch { }

            try
            {
                Type = info.GetString("Type");
            }

            catch { }
        }
       
        /// <summary>
        /// Writes the fifteen names that the serialization constructor reads; a name added here
        /// needs a matching read there to survive a round trip.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Lets RoughneckRecord write Id and RelatedAccount first, alongside whatever Record
            // itself stores.
            base.GetObjectData(info, context);
            info.AddValue("WellId", WellId);
            info.AddValue("WellIdType", WellIdType);
            info.AddValue("Modified", Modified);
            info.AddValue("CreationContactId", CreationContactId);
            info.AddValue("CompanyId", CompanyId);
            info.AddValue("District", District);
            info.AddValue("Area", Area);
            info.AddValue("Field", Field);
            info.AddValue("Name", Name);
            info.AddValue("ContactName", ContactName);
            info.AddValue("ContactPhone", ContactPhone);
            info.AddValue("StatusId", StatusId);
            info.AddValue("Status", Status);
            info.AddValue("TypeId", TypeId);
            info.AddValue("Type", Type);
        }
        #endregion

    }
}
