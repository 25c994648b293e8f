/*
 * Library node with its own serialization. GetObjectData writes six named values, and the
 * protected constructor reads them back under the same names, so the two lists must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.SharePoint.API {

	/// <summary>
	/// Document library of a SharePoint site: Id is the list GUID, Name its title, Path the
	/// absolute URL of its root folder.
	/// </summary>
	[Serializable]
	public class SharePointDocumentLibrary : SharePointEntity, ISerializable {
		public SharePointDocumentLibrary() {
			this.Folders = new List<SharePointFolder>();
		}

		/// <summary>
		/// This constructor does not run the parameterless one, so Folders is exactly the stored
		/// list.
		/// </summary>
		protected SharePointDocumentLibrary(SerializationInfo info, StreamingContext context) {
			this.Id = info.GetString("Id");
			this.Name = info.GetString("Name");
			this.Path = info.GetString("Path");
			this.RootSiteUrl = info.GetString("RootSiteUrl");
			// Parent is stored as well, so serializing a library also carries its ancestors.
			this.Parent = (SharePointEntity)info.GetValue("Parent", typeof(SharePointEntity));
			this.Folders = (IList<SharePointFolder>)info.GetValue("Folders", typeof(IList<SharePointFolder>));
		}

		public string Id { get; set; }

		public IList<SharePointFolder> Folders { get; set; }

		/// <summary>
		/// Virtual so that a derived class can add its own values.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Id", this.Id);
			info.AddValue("Name", this.Name);
			info.AddValue("Path", this.Path);
			info.AddValue("RootSiteUrl", this.RootSiteUrl);
			info.AddValue("Parent", this.Parent);
			info.AddValue("Folders", this.Folders);
		}
	}
}
