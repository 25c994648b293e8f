using System;
using System.Collections.Generic;

namespace Teldera.Plugin.DataSource.SharePoint.API {

	/// <summary>
	/// A SharePoint web: Path is the web URL, Name its title.
	/// </summary>
	[Serializable]
	public class SharePointSite : SharePointEntity {
		public SharePointSite() {
			this.Sites = new List<SharePointSite>();
			this.DocumentLibraries = new List<SharePointDocumentLibrary>();
		}

		public IList<SharePointSite> Sites { get; private set; }

		public IList<SharePointDocumentLibrary> DocumentLibraries { get; set; }
	}
}
