/*
 * Represents one Box.net file entry. Deserialize builds it from an XML element's attributes and
 * its nested tag ids. GetObjectData and the protected constructor round-trip its fields through
 * .NET serialization under fixed keys. BoxnetFolder derives from it and reuses the protected key
 * constants, so renaming a key changes the stored format of both types. Parent links an entry to
 * its containing folder, and GetFullPath and HasPermission are computed from Parent and the
 * permission letter string.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Collections.Generic;

using Wintellect.PowerCollections;

using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet.Api {
	[Serializable]
	public class BoxnetFile : ISerializable {
		/// <summary>
		/// These keys are used by both GetObjectData and the serialization constructor. Most of the
		/// protected ones also serve as XML attribute names in Deserialize, here or in
		/// BoxnetFolder, so changing one changes both formats.
		/// </summary>
		protected const String ID_SERIALIZATION_KEY = "id";
		protected const String NAME_SERIALIZATION_KEY = "name";
		private const String USER_ID_SERIALIZATION_KEY = "userId";
		protected const String DESCRIPTION_SERIALIZATION_KEY = "description";
		protected const String SHARED_SERIALIZATION_KEY = "shared";
		private const String SHARED_LINK_SERIALIZATION_KEY = "sharedLink";
		private const String PARENT_SERIALIZATION_KEY = "parent";
		protected const String UPDATED_SERIALIZATION_KEY = "updated";
		private const String TAGS_SERIALIZATION_KEY = "tags";
		private const String HAS_COLLABORATORS_SERIALIZATION_KEY = "hasCollaborators";
		protected const String PERMISSIONS_SERIALIZATION_KEY = "permissions";

		private long id;
		private String name;
		private long userId;
		private String description;
		private bool shared;
		private String sharedLink;
		private BoxnetFolder parent;
		private DateTime updated;
		/// <summary>
		/// Starts as an empty list, so an entry with no tags element, or a stream without the tags
		/// key, still has a non-null list. The Tags getter copies this list and needs it non-null.
		/// </summary>
		private IList<String> tags = new List<String>();
		private bool hasCollaborators;
		private String permissions;

		public const long ROOT_FOLDER_ID = 0;
		/// <summary>
		/// GetFullPath puts this separator before each folder name, so every path begins with a
		/// backslash.
		/// </summary>
		public const String PATH_SEPARATOR = "\\";
		/// <summary>
		/// Each permission maps to one letter that HasPermission looks for inside the Permissions
		/// string. For example, "DV" grants Downloading and Viewing but not Upload.
		/// </summary>
		public static readonly IDictionary<BoxnetFolderPermission, String> Permission2Flag = new Dictionary<BoxnetFolderPermission, String>()
		{
			{ BoxnetFolderPermission.Downloading, "D" },
			{ BoxnetFolderPermission.Commenting, "C" },
			{ BoxnetFolderPermission.Delete, "E" },
			{ BoxnetFolderPermission.Tagging, "G" },
			{ BoxnetFolderPermission.Rename, "M" },
			{ BoxnetFolderPermission.SetItemOptions, "O" },
			{ BoxnetFolderPermission.Preview, "P" },
			{ BoxnetFolderPermission.Sharing, "S" },
			{ BoxnetFolderPermission.TaskCreation, "I" },
			{ BoxnetFolderPermission.Upload, "U" },
			{ BoxnetFolderPermission.Viewing, "V" },
		};

		#region Construction

		public BoxnetFile() { }

		/// <summary>
		/// Each field is read in its own try. A missing key makes SerializationInfo throw
		/// SerializationException, and the field then keeps its default or initializer. For
		/// example, a stream without "tags" leaves the empty list in place.
		/// </summary>
		protected BoxnetFile(SerializationInfo info, StreamingContext context) {
			try {
				this.id = info.GetInt64(ID_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.name = info.GetString(NAME_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.userId = info.GetInt64(USER_ID_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.description = info.GetString(DESCRIPTION_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.shared = info.GetBoolean(SHARED_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.sharedLink = info.GetString(SHARED_LINK_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.parent = (BoxnetFolder)info.GetValue(PARENT_SERIALIZATION_KEY, typeof(BoxnetFolder));
			} catch (SerializationException) { }
			try {
				this.updated = (DateTime)info.GetValue(UPDATED_SERIALIZATION_KEY, typeof(DateTime));
			} catch (SerializationException) { }
			try {
				this.tags = (IList<String>)info.GetValue(TAGS_SERIALIZATION_KEY, typeof(IList<String>));
			} catch (SerializationException) { }
			try {
				this.hasCollaborators = info.GetBoolean(HAS_COLLABORATORS_SERIALIZATION_KEY);
			} catch (SerializationException) { }
			try {
				this.permissions = info.GetString(PERMISSIONS_SERIALIZATION_KEY);
			} catch (SerializationException) { }
		}

		/// <summary>
		/// Only the id attribute is required; every other attribute is optional. The name comes
		/// from "file_name", not "name" as in BoxnetFolder. Subfolders are not read here.
		/// </summary>
		internal static BoxnetFile Deserialize(XmlNode e, IDictionary<long, String> tagID2Name) {
			BoxnetFile f = new BoxnetFile();
			if (e.Attributes[ID_SERIALIZATION_KEY] == null)
				throw new BoxnetFormatException("File id attribute not specified");
			// A malformed or out-of-range id makes long.Parse throw. That exception is not wrapped
			// in BoxnetFormatException, unlike tag ids.
			f.Id = long.Parse(e.Attributes[ID_SERIALIZATION_KEY].Value);
			if (e.Attributes["file_name"] != null)
				f.Name = e.Attributes["file_name"].Value;
			if (e.Attributes["user_id"] != null)
				f.UserId = long.Parse(e.Attributes["user_id"].Value);
			if (e.Attributes[DESCRIPTION_SERIALIZATION_KEY] != null)
				f.Description = e.Attributes[DESCRIPTION_SERIALIZATION_KEY].Value;
			if (e.Attributes[SHARED_SERIALIZATION_KEY] != null)
				f.Shared = long.Parse(e.Attributes[SHARED_SERIALIZATION_KEY].Value) != 0;
			if (e.Attributes["shared_link"] != null)
				f.SharedLink = e.Attributes["shared_link"].Value;
			if (e.Attributes[UPDATED_SERIALIZATION_KEY] != null)
				f.Updated = BoxnetApi.ZERO_DATETIME.AddSeconds(double.Parse(e.Attributes[UPDATED_SERIALIZATION_KEY].Value));
			if (e.Attributes["has_collaborators"] != null)
				f.HasCollaborators = long.Parse(e.Attributes["has_collaborators"].Value) != 0;
			if (e.Attributes[PERMISSIONS_SERIALIZATION_KEY] != null)
				f.Permissions = e.Attributes[PERMISSIONS_SERIALIZATION_KEY].Value;

			//Assign tags
			XmlNode eTags = e["tags"];
			if (eTags != null) {
				IList<String> tags = new List<String>();
				foreach (XmlNode eTag in eTags.ChildNodes) {
					// Tag elements without an id are skipped silently.
					if (eTag.Attributes[ID_SERIALIZATION_KEY] == null) continue;
					long tagID = 0;
					try {
						tagID = long.Parse(eTag.Attributes[ID_SERIALIZATION_KEY].Value);
					} catch (Exception ex) {
						throw new BoxnetFormatException("Tag Id can not be parsed", ex);
					}
					// Ids missing from tagID2Name are dropped. For example, with the map {5:
					// "work"}, tag ids 5 and 9 give ["work"].
					if (tagID2Name.ContainsKey(tagID))
						tags.Add(tagID2Name[tagID]);
				}
				// Tags is assigned only when a tags element exists; otherwise the empty initial
				// list remains.
				f.Tags = tags;
			}
			return f;
		}
		#endregion
		#region Public properties

		public long Id {
			get { return this.id; }
			set { id = value; }
		}

		public String Name {
			get { return this.name; }
			set { name = value; }
		}

		public long UserId {
			get { return this.userId; }
			set { userId = value; }
		}

		public String Description {
			get { return this.description; }
			set { description = value; }
		}

		public bool Shared {
			get { return this.shared; }
			set { shared = value; }
		}

		public String SharedLink {
			get { return this.sharedLink; }
			set { sharedLink = value; }
		}

		public BoxnetFolder Parent {
			get { return this.parent; }
			set { parent = value; }
		}

		public DateTime Updated {
			get { return this.updated; }
			set { updated = value; }
		}

		///<summary> Collection changes does not affect the original collection </summary>
		public IList<String> Tags {
			// Both accessors copy the list, so callers never hold the internal list. Setting null
			// makes the List constructor throw ArgumentNullException.
			get { return new List<String>(this.tags); }
			set { this.tags = new List<String>(value); }
		}

		public bool HasCollaborators {
			get { return this.hasCollaborators; }
			set { hasCollaborators = value; }
		}

		public String Permissions {
			get { return this.permissions; }
			set { this.permissions = value; }
		}
		#endregion
		#region Public methods

		/// <summary>
		/// Returns the parent's full path plus a separator, or a lone separator when there is no
		/// parent. For a file inside folder "Docs" under a parentless folder "All", this gives
		/// "\All\Docs\".
		/// </summary>
		public virtual String GetFullPath() {
			if (this.Parent == null) return PATH_SEPARATOR;
			return this.Parent.GetFullPath() + PATH_SEPARATOR;
		}

		public bool HasPermission(BoxnetFolderPermission permision) {
			// A null Permissions string grants every permission; otherwise the mapped letter must
			// appear in it. Permissions "DV" gives true for Viewing and false for Delete.
			return this.Permissions == null || this.Permissions.Contains(Permission2Flag[permision]);
		}

		/// <summary>
		/// Writes all eleven fields under the same keys the constructor reads. Parent is written as
		/// an object reference, so serializing a file also serializes its folder and everything
		/// that folder references.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue(ID_SERIALIZATION_KEY, this.id);
			info.AddValue(NAME_SERIALIZATION_KEY, this.name);
			info.AddValue(USER_ID_SERIALIZATION_KEY, this.userId);
			info.AddValue(DESCRIPTION_SERIALIZATION_KEY, this.description);
			info.AddValue(SHARED_SERIALIZATION_KEY, this.shared);
			info.AddValue(SHARED_LINK_SERIALIZATION_KEY, this.sharedLink);
			info.AddValue(PARENT_SERIALIZATION_KEY, this.parent);
			info.AddValue(UPDATED_SERIALIZATION_KEY, this.updated);
			info.AddValue(TAGS_SERIALIZATION_KEY, this.tags);
			info.AddValue(HAS_COLLABORATORS_SERIALIZATION_KEY, this.hasCollaborators);
			info.AddValue(PERMISSIONS_SERIALIZATION_KEY, this.permissions);
		}
		#endregion
	}
}
