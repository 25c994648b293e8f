using System;
using System.Collections.Generic;

namespace Teldera.Plugin.DataSource.SharePoint.API {

	/// <summary>
	/// Folder in a document library: Id is the list's file reference, FullName the path below the
	/// site in lower case without a leading slash. Dates are kept as text.
	/// </summary>
	[Serializable]
	public class SharePointFolder : SharePointEntity {
		public SharePointFolder() {
			this.ChildFolders = new List<SharePointFolder>();
		}

		public string Id { get; set; }

		public string FullName { get; set; }

		public string CreationDate { get; set; }

		public string LastModifiedDate { get; set; }

		public IList<SharePointFolder> ChildFolders { get; set; }
	}
}
