/*
 * Constant texts for the SharePoint page, the tree menus, their dialogs and drag and drop, plus a
 * 32 by 32 logo icon built once from a blank bitmap.
 */
using System.Drawing;

namespace Teldera.Plugin.DataSource.SharePoint.Properties
{
	/// <summary>Texts and the logo of the SharePoint page, tree menu and drag and drop (the logo is a blank placeholder).</summary>
	internal static class Resources
	{
		/// <summary>
		/// Created once, when the class is first used, so every Logo call returns the same Icon
		/// object.
		/// </summary>
		private static readonly Icon logo = Icon.FromHandle(new Bitmap(32, 32).GetHicon());

		internal static Icon Logo { get { return logo; } }

		/// <summary>
		/// Shown as the page description when the folder view registers its page.
		/// </summary>
		internal const string PageDescription = "Browse and share the libraries of your SharePoint sites";
		internal const string Title = "SharePoint";
		internal const string AddNewSite = "Add site...";
		internal const string AdministrateSites = "Manage sites...";
		internal const string RemoveConfiguration = "Remove site";
		/// <summary>
		/// Confirmation question; the text says removal covers both the site and its files.
		/// </summary>
		internal const string AreYouSureAboutRemovingSiteConfiguration = "Remove this site and its files from the library?";
		internal const string ConfirmConfigurationRemoval = "Remove site";
		internal const string ConfigurationSuccessfulyRemoved = "The site was removed.";
		internal const string ErrorRemovingConfiguration = "Failed to remove the site configuration";
		internal const string Open = "Open in browser";
		internal const string OpenInExplorer = "Open in Explorer";
		internal const string OpeningFolderInExplorer = "Opening the folder...";
		/// <summary>
		/// Format string with two placeholders.
		/// </summary>
		internal const string CouldNotOpenFolder = "Could not open the folder {0}: {1}";
		internal const string CouldNotStartExplorer = "Could not start Explorer";
		internal const string NewFolder = "New folder";
		internal const string NewDocumentLibrary = "New document library";
		internal const string CreatePictureLibrary = "New picture library";
		internal const string NewFolderName = "New folder";
		/// <summary>
		/// Prompt text for a new name, used for folders and libraries.
		/// </summary>
		internal const string EnterNewName = "Enter the new name:";
		internal const string CreatingNewFolder = "Creating the folder...";
		internal const string ErrorCreatingNewFolder = "Failed to create the folder";
		internal const string NewFolderCreationFailed = "The folder could not be created.";
		internal const string Rename = "Rename";
		internal const string RenameEntity = "Rename...";
		internal const string RenameInProgress = "Renaming...";
		internal const string RenameFailed = "The folder could not be renamed.";
		internal const string ErrorRenamingEntity = "Failed to rename the folder";
		internal const string Delete = "Delete";
		internal const string DeleteEntity = "Delete";
		internal const string ConfirmFolderDeletion = "Delete this folder and everything in it?";
		internal const string DeletingFolder = "Deleting...";
		internal const string ErrorDeletingEntity = "Failed to delete the folder";
		internal const string TheFolderWasNotDeleted = "The folder was not deleted.";
		internal const string ShareSharepointLink = "Share link...";
		internal const string ShareLink = "Share link";
		internal const string SharepointLink = "SharePoint link";
		/// <summary>
		/// Format string with one placeholder.
		/// </summary>
		internal const string ShareLinkFrom = "SharePoint link: {0}";
		internal const string Refresh = "Refresh";
		internal const string CrawlSites = "Crawl sites now";
		internal const string RelateToItemOperation = "Upload to";
		/// <summary>
		/// Texts for a drop on an unsupported node, items that can't be uploaded, and no configured
		/// site.
		/// </summary>
		internal const string UnsupportedDragDropTarget = "Drop the files on a library or folder";
		internal const string UnsupportedDragDropFormat = "These items cannot be uploaded";
		internal const string NotConfiguredDragDropTarget = "No SharePoint site is configured";
		internal const string UploadCaption = "Upload";
	}
}
