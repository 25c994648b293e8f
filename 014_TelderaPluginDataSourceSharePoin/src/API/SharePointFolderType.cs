/*
 * Kind of folder: plain folder, document library or picture library.
 */
namespace Teldera.Plugin.DataSource.SharePoint.API {
	public enum SharePointFolderType {
		NormalFolder,
		DocumentLibrary,
		PictureLibrary
	}
}
