/*
 * Constant texts for the SharePoint file menu and its dialogs: captions, titles, wait messages and
 * failures for opening, downloading, sending a link, check out, check in, undo, rename and delete.
 */
namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>Texts of the SharePoint file menu.</summary>
	internal static class Strings
	{
		internal const string Title = "SharePoint";
		internal const string EditFile = "Open";
		internal const string OpenInBrowser = "Open in browser";
		internal const string ShowSharePointInExplorer = "Show in Explorer";
		internal const string DownloadFile = "Download...";
		/// <summary>
		/// File-dialog filter with one placeholder used in both label and pattern; with "docx" it
		/// reads "docx files|*.docx|All files|*.*".
		/// </summary>
		internal const string FileType = "{0} files|*.{0}|All files|*.*";
		internal const string EmailSharePointLink = "E-mail link...";
		internal const string MM_File_SendLink = "Send link";
		internal const string LinkFileText = "SharePoint file";
		/// <summary>
		/// Mail subject with one placeholder.
		/// </summary>
		internal const string MyBrowserSendMailSubject = "SharePoint file: {0}";
		internal const string CheckOutFile = "Check out";
		internal const string CheckOutFileTitle = "Check out";
		internal const string CheckingOutFileWaitText = "Checking out the file...";
		internal const string CheckOutFileFailedText = "The file could not be checked out.";
		internal const string CheckInFile = "Check in...";
		internal const string CheckInFileTitle = "Check in";
		internal const string CheckInFileMessageCommentsText = "Comments:";
		internal const string CheckingInFileWaitText = "Checking in the file...";
		internal const string CheckingInFileErrorText = "The file could not be checked in.";
		internal const string UndoCheckOutFile = "Undo check out";
		internal const string UndoCheckOutFileTitle = "Undo check out";
		internal const string UndoCheckingOutFileWaitText = "Undoing the check out...";
		internal const string UndoCheckOutFileFailedText = "The check out could not be undone.";
		internal const string RenameFile = "Rename...";
		internal const string MessageRenameFile = "Enter the new name:";
		internal const string MoveRenameFile = "Renaming the file...";
		internal const string RenameFileFailedText = "The file could not be renamed.";
		internal const string DeleteFile = "Delete";
		internal const string DeleteFileTitle = "Delete";
		internal const string DeleteFileConfirmText = "Delete the selected files?";
		internal const string DeletingFileWaitText = "Deleting the file...";
		/// <summary>
		/// Ends in a space so text added after it stays separated.
		/// </summary>
		internal const string DeleteFileFailedText = "Could not delete ";
		internal const string ConnectToRemotePath = "Connecting to the site...";
		/// <summary>
		/// Also ends in a space, like the next text, so a detail can follow it.
		/// </summary>
		internal const string CantOpenFileText = "Could not open the file. ";
		internal const string ProblemExploreFilestoreTitle = "Could not show the file in Explorer. ";
		/// <summary>
		/// Format string with two placeholders.
		/// </summary>
		internal const string ConnectFailVersionText = "Connecting for {0} failed: {1}";
	}
}
