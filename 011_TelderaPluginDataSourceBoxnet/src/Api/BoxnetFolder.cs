/*
 * Extends BoxnetFile with a folder's files and subfolders, forming a tree in which each child's
 * Parent points back to its folder. DeserializeRecursively builds a whole tree. It calls
 * Deserialize for the node's own attributes, tags and files, then recurses into sub_folders and
 * stores the results sorted by CompareTo. Serialization adds the two lists to the base fields, and
 * FindFolderByID walks the tree depth-first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

using Wintellect.PowerCollections;

using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet.Api {
	[Serializable]
	public class BoxnetFolder : BoxnetFile, IComparable<BoxnetFolder> {
		private const String FILES_SERIALIZATION_KEY = "files";
		private const String SUB_FOLDERS_SERIALIZATION_KEY = "subFolders";

		private IList<BoxnetFile> files = new List<BoxnetFile>();
		private IList<BoxnetFolder> subFolders = new List<BoxnetFolder>();

		#region Construction

		public BoxnetFolder() { }

		/// <summary>
		/// A missing key keeps the empty-list initializer, and a stored null is replaced by an
		/// empty list. Either way, the Files and SubFolders getters never copy a null.
		/// </summary>
		protected BoxnetFolder(SerializationInfo info, StreamingContext context) : base(info, context) {
			try {
				this.files = (IList<BoxnetFile>)info.GetValue(FILES_SERIALIZATION_KEY, typeof(IList<BoxnetFile>)) ?? new List<BoxnetFile>();
			} catch (SerializationException) { }
			try {
				this.subFolders = (IList<BoxnetFolder>)info.GetValue(SUB_FOLDERS_SERIALIZATION_KEY, typeof(IList<BoxnetFolder>)) ?? new List<BoxnetFolder>();
			} catch (SerializationException) { }
		}

		/// <summary>
		/// Hides the base Deserialize and repeats its attribute handling. Differences: the name
		/// comes from "name", and empty shared and updated values are skipped. It reads files but
		/// not subfolders, which only DeserializeRecursively adds.
		/// </summary>
		internal static new BoxnetFolder Deserialize(XmlNode e, IDictionary<long, String> tagID2Name) {
			BoxnetFolder f = new BoxnetFolder();
			if (e.Attributes[ID_SERIALIZATION_KEY] == null)
				throw new BoxnetFormatException("File id attribute not specified");
			f.Id = long.Parse(e.Attributes[ID_SERIALIZATION_KEY].Value);
			if (e.Attributes[NAME_SERIALIZATION_KEY] != null)
				f.Name = e.Attributes[NAME_SERIALIZATION_KEY].Value;
			if (e.Attributes["user_id"] != null)
				f.UserId = long.Parse(e.Attributes["user_id"].Value);
			if (e.Attributes[DESCRIPTION_SERIALIZATION_KEY] != null)
				f.Description = e.Attributes[DESCRIPTION_SERIALIZATION_KEY].Value;
			// The length check skips an empty value that long.Parse would reject with an
			// exception.
			if (e.Attributes[SHARED_SERIALIZATION_KEY] != null && e.Attributes[SHARED_SERIALIZATION_KEY].Value.Length > 0)
				f.Shared = long.Parse(e.Attributes[SHARED_SERIALIZATION_KEY].Value) != 0;
			if (e.Attributes["shared_link"] != null)
				f.SharedLink = e.Attributes["shared_link"].Value;
			if (e.Attributes[UPDATED_SERIALIZATION_KEY] != null && !StringUtility.IsNullOrEmpty(e.Attributes[UPDATED_SERIALIZATION_KEY].Value))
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
					if (eTag.Attributes[ID_SERIALIZATION_KEY] == null) continue;
					long tagID = 0;
					try {
						tagID = long.Parse(eTag.Attributes[ID_SERIALIZATION_KEY].Value);
					} catch (Exception ex) {
						throw new BoxnetFormatException("Tag Id can not be parsed", ex);
					}
					if (tagID2Name.ContainsKey(tagID))
						tags.Add(tagID2Name[tagID]);
				}
				f.Tags = tags;
			}
			//Assign files
			IList<BoxnetFile> files = new List<BoxnetFile>();
			// Each child of the files element goes through BoxnetFile.Deserialize and gets this
			// folder as Parent, which GetFullPath relies on. Without a files element, an empty
			// list is assigned.
			XmlNode eFiles = e.SelectSingleNode(FILES_SERIALIZATION_KEY);
			if (eFiles != null)
				foreach (XmlNode eFile in eFiles.ChildNodes) {
					BoxnetFile file = BoxnetFile.Deserialize(eFile, tagID2Name);
					file.Parent = f;
					files.Add(file);
				}
			f.Files = files;

			return f;
		}

		/// <summary>
		/// Recurses once per nesting level. Each subfolder's Parent is set after its own subtree is
		/// built.
		/// </summary>
		internal static BoxnetFolder DeserializeRecursively(XmlNode e, IDictionary<long, String> tagID2Name) {
			BoxnetFolder f = BoxnetFolder.Deserialize(e, tagID2Name);
			IList<BoxnetFolder> subFolders = new List<BoxnetFolder>();
			//Assign subfolders
			XmlNode eFolders = e.SelectSingleNode("sub_folders");
			if (eFolders != null) {
				BoxnetFolder subFolder;
				foreach (XmlNode eFolder in eFolders.ChildNodes) {
					subFolder = BoxnetFolder.DeserializeRecursively(eFolder, tagID2Name);
					subFolder.Parent = f;
					subFolders.Add(subFolder);
				}
			}
			// Algorithms.Sort orders the subfolders with CompareTo. Names "beta", "Alpha" and null
			// come out as null, "Alpha", "beta".
			f.SubFolders = new List<BoxnetFolder>(Algorithms.Sort(subFolders));

			return f;
		}
		#endregion
		#region Public properties

		///<summary> Does not affect the original collection </summary>
		public IList<BoxnetFile> Files {
			get { return new List<BoxnetFile>(this.files); }
			set {
				// Null is rejected before copying, so the field is never null after construction
				// or deserialization.
				ArgumentValidator.ValidateNotNull(value, "value");
				this.files = new List<BoxnetFile>(value);
			}

		}

		///<summary> Does not affect the original collection </summary>
		public IList<BoxnetFolder> SubFolders {
			get { return new List<BoxnetFolder>(this.subFolders); }
			set {
				ArgumentValidator.ValidateNotNull(value, "value");
				this.subFolders = new List<BoxnetFolder>(value);
			}
		}
		#endregion
		#region Public methods

		/// <summary>
		/// Pre-order depth-first search that returns the first folder with a matching id, or null
		/// when none matches. It iterates the private field so no copy is made at each level.
		/// </summary>
		public BoxnetFolder FindFolderByID(long folderID) {
			if (this.Id == folderID) return this;
			foreach (BoxnetFolder folder in this.subFolders) {
				BoxnetFolder f = folder.FindFolderByID(folderID);
				if (f != null) return f;
			}
			return null;
		}

		/// <summary>
		/// For folder "Docs" whose parent is a parentless folder "All", this gives "\All\Docs".
		/// </summary>
		public override String GetFullPath() {
			return base.GetFullPath() + Name;
		}

		/// <summary>
		/// Base fields are written first, then the two lists, under the keys the serialization
		/// constructor reads back.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue(FILES_SERIALIZATION_KEY, this.files);
			info.AddValue(SUB_FOLDERS_SERIALIZATION_KEY, this.subFolders);
		}

		/// <summary>
		/// Compares names case-insensitively, with null names sorting first. "apple" comes before
		/// "Banana", and two null names compare equal.
		/// </summary>
		public int CompareTo(BoxnetFolder other) {
			if (this.Name == null) return other.Name == null ? 0 : -1;
			return other.Name == null ? 1 : String.Compare(this.Name, other.Name, true);
		}
		#endregion
	}
}
