/*
 * Holds one work order from the Roughneck data source as plain properties on top of
 * RoughneckRecord, which adds Id, RelatedAccount and search by those two values. GetObjectData
 * writes the base entries and then eleven named values. The serialization constructor reads the
 * same eleven names after the base has loaded, each in a try block that discards any exception, so
 * a missing entry leaves that property at its default.
 */
using System;
using System.Text;
using Teldera.Search;
using System.Runtime.Serialization;
using Teldera.Entities;

namespace Teldera.Plugin.DataSource.Roughneck.Data
{
    /// <summary>
    /// Keeps the inherited SearchableFields, so group, description and status text are not part of
    /// search.
    /// </summary>
    [Serializable]
    public class WorkOrderLocal : RoughneckRecord
    {
        #region Constructors
        /// <summary>
        /// Creates an empty work order to be filled through the property setters.
        /// </summary>
        public WorkOrderLocal()
        {

        }
        #endregion

        #region Public Properties
        string groupName;

        public string GroupName
        {
            get { return groupName; }
            set { groupName = value; }
        }

        string description;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// Defaults to false both when never set and when the "IsScheduled" entry cannot be read.
        /// </summary>
        bool isScheduled;

        public bool IsScheduled
        {
            get { return isScheduled; }
            set { isScheduled = value; }
        }
        string statusType;

        public string StatusType
        {
            get { return statusType; }
            set { statusType = value; }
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
        DateTime modified;

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
        }
        bool isDraft;

        public bool IsDraft
        {
            get { return isDraft; }
            set { isDraft = value; }
        }
        /// <summary>
        /// A plain DateTime, so a work order with no expected completion holds DateTime.MinValue
        /// rather than null.
        /// </summary>
        DateTime expectedCompletion;

        public DateTime ExpectedCompletion
        {
            get { return expectedCompletion; }
            set { expectedCompletion = value; }
        }
        /// <summary>
        /// The numeric id and the MaintenanceType text below are stored and loaded separately;
        /// nothing keeps them consistent.
        /// </summary>
        int maintenanceTypeId;

        public int MaintenanceTypeId
        {
            get { return maintenanceTypeId; }
            set { maintenanceTypeId = value; }
        }
        string maintenanceType;

        public string MaintenanceType
        {
            get { return maintenanceType; }
            set { maintenanceType = value; }
        }
        #endregion


        #region Serialziation
        /// <summary>
        /// Runs after RoughneckRecord has loaded Id and RelatedAccount, then restores each property
        /// by name, independent of write order.
        /// </summary>
        protected WorkOrderLocal(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                CompanyId = info.GetInt32("CompanyId");
            }
            catch (Exception)
            {
            }

            try
            {
                CreationContactId = info.GetInt32("CreationContactId");
            }
            catch (Exception)
            {
            }

            try
            {
                GroupName = info.GetString("GroupName");
            }
            catch (Exception)
            {
            }

            try
            {
                Description = info.GetString("Description");
            }
            catch (Exception)
            {
            }

            try
            {
                StatusType = info.GetString("StatusType");
            }
            catch (Exception)
            { }

            try
            {
                IsDraft = info.GetBoolean("IsDraft");
            }
            catch (Exception)
            { }

            try
            {
                IsScheduled = info.GetBoolean("IsScheduled");
            }
            catch (Exception)
            { }

            try
            {
                // Like the other reads, a failure here is swallowed and Modified stays
                // DateTime.MinValue.
                Modified = info.GetDateTime("Modified");
            }
            catch (Exception)
            { }

            try
            {
                ExpectedCompletion = info.GetDateTime("ExpectedCompletion");
            }
            catch (Exception)
            { }

            try
            {
                MaintenanceTypeId = info.GetInt32("MaintenanceTypeId");
            }
            catch (Exception)
            { }

            try
            {
                MaintenanceType = info.GetString("MaintenanceType");
            }
            catch (Exception)
            { }
        }
        

        /// <summary>
        /// Writes the eleven names the serialization constructor reads, so the name lists here and
        /// there must stay in step.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base entries come first so the inherited Id and RelatedAccount are present for
            // RoughneckRecord's serialization constructor.
            base.GetObjectData(info, context);
            info.AddValue("CompanyId", CompanyId);
            info.AddValue("CreationContactId", CreationContactId);
            info.AddValue("GroupName", GroupName);
            info.AddValue("Description", Description);
            info.AddValue("StatusType", StatusType);
            info.AddValue("IsDraft", IsDraft);
            info.AddValue("IsScheduled", IsScheduled);
            info.AddValue("Modified", Modified);
            info.AddValue("ExpectedCompletion", ExpectedCompletion);
            info.AddValue("MaintenanceTypeId", MaintenanceTypeId);
            info.AddValue("MaintenanceType", MaintenanceType);
        }
        #endregion
    }
}
