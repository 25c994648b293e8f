/*
 * Plain data types for locations, equipment, work orders, contacts, attachments and the tokens and
 * applications tied to them, with enums whose explicit integer values name types, statuses and
 * rights. Classes marked with the data contract attributes expose only their data-member
 * properties to DataContractSerializer; AuthenticationToken, Contact and Application carry no such
 * attributes. Most classes offer a ShallowCopy built on MemberwiseClone, so a copy gets its own
 * value-type and string properties but shares any referenced objects with its source. The types
 * hold no logic or shared state, so no call order is needed.
 */
using System;
using System.Runtime.Serialization;

namespace Peldetix.Roughneck.Entities {

	#region Identifiers

	/// <summary>
	/// Because the values are explicit, reordering members leaves their numbers unchanged. A new
	/// Location starts at 0, Unknow. Casting an integer not listed here gives an unnamed value
	/// rather than Unknow.
	/// </summary>
	public enum LocationWellIdType {
		Unknow = 0,
		Dls = 1617,
		Nts = 1618,
		Generic = 1619,
		Other = 1620,
	}

	public enum WorkOrderStatusType {
		Unknow = 0,
		Upcoming = 1763,
		Active = 1764,
		Completed = 1765,
	}

	public enum AttachmentType {
		Unknow = 0,
		File = 1625,
		Image = 1626,
	}

	/// <summary>
	/// Zero here is Location, not an unknown marker. An Attachment or AttachmentUploadParams whose
	/// ParentType is never set points at a location by default, and ParentId is read against that.
	/// </summary>
	public enum AttachmentParentType {
		Location = 0,
		Equipment = 1,
		WorkOrder = 2,
	}

	/// <summary>
	/// Three states rather than a Boolean, so a value left at its default (Unknow) can be told
	/// apart from an explicit No.
	/// </summary>
	public enum AuthorizationType {
		Unknow = 0,
		Yes  = 1,
		No = 2,
	}

	public enum ContactType {
		Unknow = 0,
		Staff = 3563,
		Contractor = 3564,
		ThirdParty = 3565,
	}

	/// <summary>
	/// No member is zero, so default(ContactRight) matches no named right. The Modify, View and
	/// Delete rights are separate values for each of equipment, location and work order, plus
	/// "draft" and "my draft" variants.
	/// </summary>
	public enum ContactRight {
		ModifyEquipment = 1636,
		ModifyLocation = 1814,
		ModifyWorkOrder = 1801,
		ModifyMyDraftEquipment = 1640,
		ModifyMyDraftLocation = 1813,
		ModifyMyDraftWorkOrder = 3562,
		ViewDraftEquipment = 1688,
		ViewDraftLocation = 1811,
		ViewDraftWorkOrder = 3558,
		ViewMyDraftEquipment = 1689,
		ViewMyDraftLocation = 1812,
		ViewMyDraftWorkOrder = 3559,
		ViewEquipment = 1631,
		ViewEquipmentAttachments = 1634,
		ViewEquipmentLocation = 1633,
		ViewLocation = 1818,
		ViewLocationAttachments = 1819,
		ViewWorkOrder = 1800,
		ViewWorkOrderAttachments = 1806,
		DeleteLocation = 1816,
		DeleteEquipment = 1670,
		DeleteWorkOrder = 1804
	}

	#endregion Identifiers

	/// <summary>
	/// Only the properties marked as data members take part in contract serialization. The Id/name
	/// pairs StatusId/Status and TypeId/Type are plain independent properties; setting one does not
	/// update the other.
	/// </summary>
	[DataContractAttribute]
	public class Location {
		[DataMemberAttribute]
		public Int32 Id { get; set; }

        [DataMemberAttribute]
		public LocationWellIdType WellIdType { get; set; }

        [DataMemberAttribute]
		public String WellId { get; set; }

        [DataMemberAttribute]
        public Int32 CreationContactId { get; set; }

        [DataMemberAttribute]
		public Int32 CompanyId { get; set; }

        [DataMemberAttribute]
		public String District { get; set; }

        [DataMemberAttribute]
		public String Area { get; set; }

        [DataMemberAttribute]
		public String Field { get; set; }

        [DataMemberAttribute]
		public String Name { get; set; }

        [DataMemberAttribute]
		public String ContactName { get; set; }

        [DataMemberAttribute]
		public String ContactPhone { get; set; }

        [DataMemberAttribute]
		public DateTime Modified { get; set; }

        [DataMemberAttribute]
		public Boolean IsDraft { get; set; }

        [DataMemberAttribute]
        public Boolean IsDeleted { get; set; }

        [DataMemberAttribute]
        public Int32 StatusId { get; set; }

        [DataMemberAttribute]
        public String Status { get; set; }

        [DataMemberAttribute]
        public Int32 TypeId { get; set; }

        [DataMemberAttribute]
        public String Type { get; set; }

        /// <summary>
        /// Every property of Location is a value type, an enum or an immutable string. Assigning a
        /// property on the copy therefore never changes the original.
        /// </summary>
        public Location ShallowCopy() {
            return (Location)this.MemberwiseClone();
        }
	}

    /// <summary>
    /// Unlike the contract types, this class has no serialization attributes. Used is a DateTime
    /// and reads as DateTime.MinValue until it is assigned.
    /// </summary>
    public class AuthenticationToken {
        public Int32 Id { get; set; }

        public String Token { get; set; }

        public Int32 ApplicationId { get; set; }

        public Int32 ContactId { get; set; }

        public DateTime Used { get; set; }

        public Boolean IsDeleted { get; set; }

        public AuthenticationToken ShallowCopy() {
            return (AuthenticationToken)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Holds one tri-state answer for each AttachmentParentType member: Location, Equipment and
    /// WorkOrder. Each starts at Unknow.
    /// </summary>
    [DataContractAttribute]
    public class AttachmentAuthorization {
        [DataMemberAttribute]
        public AuthorizationType ModifyAttachmentInLocation { get; set; }

        [DataMemberAttribute]
        public AuthorizationType ModifyAttachmentInEquipment { get; set; }

        [DataMemberAttribute]
        public AuthorizationType ModifyAttachmentInWorkOrder { get; set; }
    }

    /// <summary>
    /// ExpectedCompletion and Modified are non-nullable, so an unset date reads as
    /// DateTime.MinValue, not null. For that reason, "no date" cannot be expressed separately.
    /// </summary>
    [DataContractAttribute]
    public class WorkOrder {
        [DataMemberAttribute]
        public Int32 Id { get; set; }

        [DataMemberAttribute]
        public String GroupName { get; set; }

        [DataMemberAttribute]
        public String Description { get; set; }

        [DataMemberAttribute]
        public Boolean IsScheduled { get; set; }

        [DataMemberAttribute]
        public WorkOrderStatusType StatusType { get; set; }

        [DataMemberAttribute]
        public Int32 CreationContactId { get; set; }

        [DataMemberAttribute]
        public Int32 CompanyId { get; set; }

        [DataMemberAttribute]
        public DateTime Modified { get; set; }

        [DataMemberAttribute]
        public DateTime ExpectedCompletion { get; set; }

        [DataMemberAttribute]
        public Boolean IsDraft { get; set; }

        [DataMemberAttribute]
        public Boolean IsDeleted { get; set; }

        [DataMemberAttribute]
        public Int32 MaintenanceTypeId { get; set; }

        [DataMemberAttribute]
        public String MaintenanceType { get; set; }

        public WorkOrder ShallowCopy() {
            return (WorkOrder)this.MemberwiseClone();
        }
    }

    [DataContractAttribute]
	public class Equipment {
		[DataMemberAttribute]
		public Int32 Id { get; set; }

        [DataMemberAttribute]
		public Int32 BaseId { get; set; }

        [DataMemberAttribute]
		public Int32 LocationId { get; set; }

        [DataMemberAttribute]
		public String Description { get; set; }

        [DataMemberAttribute]
		public Int32 ANumber { get; set; }

        /// <summary>
        /// An array of reference objects, so it may be null and is shared by reference between
        /// copies.
        /// </summary>
        [DataMemberAttribute]
		public ProvRegNumber[] PrnNumbers { get; set; }

        [DataMemberAttribute]
		public String SerialNumber { get; set; }

        [DataMemberAttribute]
		public String FieldTagNumber { get; set; }

        [DataMemberAttribute]
		public Int32 CreationContactId { get; set; }

        [DataMemberAttribute]
		public Int32 CompanyId { get; set; }

        [DataMemberAttribute]
		public DateTime Modified { get; set; }

        [DataMemberAttribute]
		public Boolean IsDraft { get; set; }

        [DataMemberAttribute]
		public Boolean IsDeleted { get; set; }

        [DataMemberAttribute]
		public Int32 StatusId { get; set; }

        [DataMemberAttribute]
		public String Status { get; set; }

        /// <summary>
        /// MemberwiseClone copies only the PrnNumbers reference. The copy and the original share
        /// one array and the same ProvRegNumber objects, so editing an element through either one
        /// shows in both.
        /// </summary>
        public Equipment ShallowCopy() {
            return (Equipment)this.MemberwiseClone();
        }
	}

	/// <summary>
	/// PasswordHash sits beside Username on a class with no data contract attributes. Type defaults
	/// to ContactType.Unknow.
	/// </summary>
	public class Contact {

        public Int32 Id { get; set; }

        public String Username { get; set; }

        public String PasswordHash { get; set; }

        public Int32 CompanyId { get; set; }

        public ContactType Type { get; set; }

        public Boolean IsDeleted { get; set; }

        public Contact ShallowCopy() {
            return (Contact)this.MemberwiseClone();
        }
	}

    [DataContractAttribute]
    public class ProvRegNumber {
        [DataMemberAttribute]
        public Int32 Id { get; set; }

        [DataMemberAttribute]
        public String PrnNumber { get; set; }

        [DataMemberAttribute]
        public Int32 ProvinceId { get; set; }

        [DataMemberAttribute]
        public String Province { get; set; }
    }

    /// <summary>
    /// The blank line does not detach the attribute; it still applies to AttachmentUploadParams.
    /// </summary>
    [DataContractAttribute]

    public class AttachmentUploadParams {
        /// <summary>
        /// ParentType and ParentId together name the owning record. For example, WorkOrder with
        /// ParentId 5 means work order 5, while Location with ParentId 5 means location 5.
        /// </summary>
        [DataMemberAttribute]
        public AttachmentParentType ParentType { get; set; }

        [DataMemberAttribute]
        public Int32 ParentId { get; set; }

        [DataMemberAttribute]
        public String Description { get; set; }

        [DataMemberAttribute]
        public String OriginalName { get; set; }
    }

    [DataContractAttribute]
    public class AttachmentDownloadParams {
        /// <summary>
        /// FileSize is an Int32, so sizes above Int32.MaxValue bytes cannot be represented here.
        /// The same limit holds for Attachment.Size.
        /// </summary>
        [DataMemberAttribute]
        public String Token { get; set; }

        [DataMemberAttribute]
        public Int32 FileSize { get; set; }
    }

	/// <summary>
	/// Stores both its own AttachmentType (File or Image) and the ParentType of its owner. Created
	/// and LastModified are independent fields with no ordering enforced here.
	/// </summary>
	[DataContractAttribute]
	public class Attachment {
        [DataMemberAttribute]
        public Int32 Id { get; set; }

        [DataMemberAttribute]
        public AttachmentType AttachmentType { get; set; }

        [DataMemberAttribute]
        public AttachmentParentType ParentType { get; set; }

        [DataMemberAttribute]
        public Int32 ParentId { get; set; }

        [DataMemberAttribute]
        public String Description { get; set; }

        [DataMemberAttribute]
        public String OriginalName { get; set; }

        [DataMemberAttribute]
        public Int32 Size { get; set; }

        [DataMemberAttribute]
        public DateTime Created { get; set; }

        [DataMemberAttribute]
        public DateTime LastModified { get; set; }

        [DataMemberAttribute]
        public Boolean IsDeleted { get; set; }

        /// <summary>
        /// All properties are values, enums or strings. Changing a property on the copy leaves the
        /// source Attachment unchanged.
        /// </summary>
        public Attachment ShallowCopy() {
            return (Attachment)this.MemberwiseClone();
        }
	}

    /// <summary>
    /// Key is a plain string property that is copied as-is by ShallowCopy. This class has no
    /// serialization attributes.
    /// </summary>
    public class Application {
        public Int32 Id { get; set; }

        public String Key { get; set; }

        public String Description { get; set; }

        public Boolean IsDeleted { get; set; }

        public Application ShallowCopy() {
            return (Application)this.MemberwiseClone();
        }
    }
}
