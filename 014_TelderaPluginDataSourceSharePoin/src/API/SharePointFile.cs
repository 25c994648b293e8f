using System;

namespace Teldera.Plugin.DataSource.SharePoint.API {

	/// <summary>
	/// File in a document library, as read from a list row. Dates are kept as text.
	/// </summary>
	[Serializable]
	public class SharePointFile : SharePointEntity {
		public string Id { get; set; }

		public string CreationDate { get; set; }

		public string LastModifiedDate { get; set; }

		/// <summary>The text stored as the item's Info: the root site URL the file was crawled from.</summary>
		public string GetExtraInformation() {
			return this.RootSiteUrl;
		}
	}
}
