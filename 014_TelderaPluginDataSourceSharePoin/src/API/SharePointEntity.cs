using System;

namespace Teldera.Plugin.DataSource.SharePoint.API {

	/// <summary>
	/// A node of a SharePoint site tree (site, library, folder or file). Path is the absolute URL;
	/// RootSiteUrl is the configured site the node was crawled from. Serializable because the
	/// crawler keeps the site tree in user data.
	/// </summary>
	[Serializable]
	public abstract class SharePointEntity {
		public string Name { get; set; }

		public string Path { get; set; }

		public string RootSiteUrl { get; set; }

		public SharePointEntity Parent { get; set; }

		/// <summary>The nearest site, this entity included; null when there is none.</summary>
		public SharePointSite GetSite() {
			SharePointEntity entity = this;
			while (entity != null && !(entity is SharePointSite)) {
				entity = entity.Parent;
			}
			return (SharePointSite)entity;
		}

		/// <summary>The nearest document library, this entity included; null when there is none.</summary>
		public SharePointDocumentLibrary GetDocumentLibrary() {
			SharePointEntity entity = this;
			while (entity != null && !(entity is SharePointDocumentLibrary)) {
				entity = entity.Parent;
			}
			return (SharePointDocumentLibrary)entity;
		}
	}
}
