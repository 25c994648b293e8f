/*
 * Uploads to Box.net by two routes. In the interactive route, each Upload overload builds a
 * workflow dialog from stored tags, saved bounds and the current token, and shows it. On OK, it
 * lists each chosen item in the shared progress dialog and queues a FileUploader, which the
 * scheduler's TaskStart handler runs. In the sync route, Init subscribes to the sync file
 * controller; matching files are copied, wrapped in a package, queued on a second scheduler and
 * tracked in a lock-guarded list until their task finishes. Init must run before Dispose, because
 * Dispose unsubscribes from the controller that Init fetched.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.DataSource.Boxnet.UI;
using Teldera.Plugin.DataSource.Boxnet.UI.Properties;
using Teldera.Plugin.Uploader;
using Teldera.UI.Controllers;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Utility;

#endregion

namespace Teldera.Plugin.DataSource.Boxnet
{
	/// <summary>
	/// The upload controller for the Box.net.
	/// </summary>
	public class UploadController : BaseController
	{
		public const string NAME = "UploadController";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(UploadController));

		private readonly DataStoreManager _dataStoreManager;
		/// <summary>
		/// Shared by both routes. Sync items are added to it only through BeginInvoke on the
		/// sidebar.
		/// </summary>
		private readonly BaseProgressFormController _progressDialog = new BaseProgressFormController();
		private readonly AuthenticationController _authenticationController;
		private readonly BoxnetChooseFolderController _boxnetChooseFolderController;
		private readonly TagsUploader _tagsUploader;
		private readonly TaskScheduler<FileUploader> _uploadTaskScheduler = new TaskScheduler<FileUploader>();
		private readonly TaskScheduler<SyncFileUploadPackage> _syncFileTaskScheduler = new TaskScheduler<SyncFileUploadPackage>();
		/// <summary>
		/// Holds sync packages that have been queued but not finished. It is touched only under a
		/// lock on itself, because both event handlers use it.
		/// </summary>
		private readonly IList<SyncFileUploadPackage> _uploadingSyncFilePackages = new List<SyncFileUploadPackage>();
		private readonly Crawler _crawler;
		/// <summary>
		/// Stays null until Init takes it from the controllers dictionary.
		/// </summary>
		private SyncFileController _syncFileController;

		public UploadController(DataStoreManager dataStoreManager,
		                        AuthenticationController authController,
		                        Crawler crawler)
			: base(UploadController.NAME)
		{
			#region Preconditions
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
			ArgumentValidator.ValidateNotNull(authController, "authenticationController");
			ArgumentValidator.ValidateNotNull(crawler, "crawler");
			#endregion

			_dataStoreManager = dataStoreManager;
			_authenticationController = authController;

			_crawler = crawler;
			_boxnetChooseFolderController = new BoxnetChooseFolderController(crawler);
			_tagsUploader = new TagsUploader(authController);
			// Runs the uploader carried by each scheduled task. Progress is reported through the
			// upload item that the progress dialog shows.
			_uploadTaskScheduler.TaskStart +=
				delegate(object sender, TaskStartEventArgs<FileUploader> e) { e.Parameter.Upload(); };
			// Of the two UploadSyncFile overloads, this one binds to the one taking
			// TaskStartEventArgs.
			_syncFileTaskScheduler.TaskStart += UploadSyncFile;
		}

		/// <summary>
		/// Uploads the specified files.
		/// </summary>
		/// <param name="owner">The owner of the wizard.</param>
		/// <param name="folder">The destination folder.</param>
		/// <param name="filenames">The filenames to upload.</param>
		/// <param name="waitDialog">The wait dialog.</param>
		public void Upload(IWin32Window owner, BoxnetFolder folder, IList<string> filenames, WaitDialog waitDialog)
		{
			#region Preconditions
			ArgumentValidator.ValidateNotNull(folder, "folder");
			ArgumentValidator.ValidateListStrings(filenames, "filenames");
			#endregion

			WorkFlowDialogController dialogController = GetWorkFlowDialogController(folder, waitDialog);
			dialogController.SetItems(filenames);

			// Tasks are created only on OK. On any other result the dialog is still disposed and
			// its bounds saved.
			if (dialogController.ShowDialog(owner) == DialogResult.OK)
			{
				CreateWorkFlowUploadTasks(dialogController);
			}

			DisposeWorkFlowDialogController(dialogController);
		}

		/// <summary>
		/// Uploads the specified mail items.
		/// </summary>
		/// <param name="owner">The owner of the wizard.</param>
		/// <param name="folder">The destination folder.</param>
		/// <param name="mailItems">The mail items to upload.</param>
		/// <param name="pleaseWaitDialog">The please wait dialog.</param>
		public void Upload(IWin32Window owner,
		                   BoxnetFolder folder,
		                   IList<MailItemInfo> mailItems,
		                   WaitDialog pleaseWaitDialog)
		{
			#region Preconditions
			ArgumentValidator.ValidateNotNull(folder, "folder");
			ArgumentValidator.ValidateList(mailItems, "mailItems");
			#endregion

			WorkFlowDialogController dialogController = GetWorkFlowDialogController(folder, pleaseWaitDialog);
			dialogController.SetItems(mailItems);

			if (dialogController.ShowDialog(owner) == DialogResult.OK)
			{
				CreateWorkFlowUploadTasks(dialogController);
			}

			DisposeWorkFlowDialogController(dialogController);
		}

		/// <summary>
		/// Uploads the specified attachments.
		/// </summary>
		/// <param name="owner">The owner of the wizard.</param>
		/// <param name="folder">The destination folder.</param>
		/// <param name="attachments">The attachments.</param>
		/// <param name="pleaseWaitDialog">The please wait dialog.</param>
		public void Upload(IWin32Window owner,
		                   BoxnetFolder folder,
		                   IList<MailAttachment> attachments,
		                   WaitDialog pleaseWaitDialog)
		{
			#region Preconditions
			ArgumentValidator.ValidateNotNull(folder, "folder");
			ArgumentValidator.ValidateList(attachments, "attachments");
			#endregion

			WorkFlowDialogController dialogController = GetWorkFlowDialogController(folder, pleaseWaitDialog);
			dialogController.SetItems(attachments);

			if (dialogController.ShowDialog(owner) == DialogResult.OK)
			{
				CreateWorkFlowUploadTasks(dialogController);
			}

			DisposeWorkFlowDialogController(dialogController);
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException if no controller is registered under
		/// SyncFileController.NAME.
		/// </summary>
		public override void Init(Model model, Teldera.UI.Framework.View view, IDictionary<string, IController> controllers)
		{
			base.Init(model, view, controllers);
			_progressDialog.Init(model, view, controllers);

			_syncFileController = (SyncFileController)controllers[SyncFileController.NAME];
			_syncFileController.UploadSyncFile += UploadSyncFile;
			_syncFileController.ShowUploadDialog += ShowUploadProgress;
		}

		/// <summary>
		/// Each pending item is told the user cancelled before the upload scheduler is disposed and
		/// the dialog's uploads are cleared.
		/// </summary>
		public override void Dispose()
		{
			if (!Disposed)
			{
				// Notify all uploading items as user cancelled
				foreach (BaseUploadItem uploadItem in _progressDialog.UploadItems)
				{
					uploadItem.RaiseUserCancelled();
				}

				_uploadTaskScheduler.Dispose();
				_tagsUploader.Dispose();

				// Clear all the uploads here
				_progressDialog.ClearUploads();
				_progressDialog.Dispose();

				_syncFileController.UploadSyncFile -= UploadSyncFile;
				_syncFileController.ShowUploadDialog -= ShowUploadProgress;

				_syncFileTaskScheduler.Dispose();
			}

			base.Dispose();
		}

		#region Private Methods
		/// <summary>
		/// The auth token is read when the dialog is created. Without saved bounds, the dialog
		/// opens at (100, 100) with size 700×500.
		/// </summary>
		private WorkFlowDialogController GetWorkFlowDialogController(BoxnetFolder folder, WaitDialog pleaseWaitDialog)
		{
			IList<string> tags = new List<string>();

			foreach (Tag tag in _dataStoreManager.Tag.GetAllTags())
			{
				tags.Add(tag.Name);
			}

			// The cast assumes that the stored value is a Rectangle, and it throws
			// InvalidCastException otherwise.
			Rectangle dialogBounds = _dataStoreManager.UserData.IsUserDataStored(DataStoreKey.UploadWorkflowDialogBounds)
			                         	? (Rectangle)_dataStoreManager.UserData.GetUserData(DataStoreKey.UploadWorkflowDialogBounds)
			                         	: new Rectangle(100, 100, 700, 500);

			return new WorkFlowDialogController(_dataStoreManager,
			                                    dialogBounds,
			                                    tags,
			                                    _boxnetChooseFolderController,
			                                    _crawler,
			                                    folder,
			                                    _authenticationController.AuthToken.Token);
		}

		/// <summary>
		/// Each item is added to the progress dialog before its uploader is queued, so the item is
		/// listed before it can start.
		/// </summary>
		private void CreateWorkFlowUploadTasks(WorkFlowDialogController dialogController)
		{
			// Spawn uploader
			foreach (UploadItem uploadItem in dialogController.UploadItems)
			{
				var fileUploader = new FileUploader(uploadItem, _authenticationController, _crawler, _tagsUploader);

				_progressDialog.AddUpload(uploadItem);
				_uploadTaskScheduler.AddTask(fileUploader);
			}
		}

		/// <summary>
		/// Schedules no upload. It only adds the item to the progress dialog on the sidebar's UI
		/// thread, and the call returns before that add runs.
		/// </summary>
		private void CreateSyncFileUploadTask(UploadItem uploadItem)
		{
			var item = uploadItem;

			View.Sidebar.BeginInvoke((EventHandler)delegate
			                                       	{
			                                       		_progressDialog.AddUpload(item);
			                                       	});
		}

		/// <summary>
		/// Any exception from saving the bounds is swallowed. The finally block still disposes the
		/// dialog controller.
		/// </summary>
		private void DisposeWorkFlowDialogController(WorkFlowDialogController dialogController)
		{
			// Before disposing, save the dialog bounds in the data store
			try
			{
				_dataStoreManager.UserData
					.SetUserData(DataStoreKey.UploadWorkflowDialogBounds, dialogController.Dialog.Bounds);
			}
			catch (Exception)
			{
			}
			finally
			{
				dialogController.Dispose();
			}
		}

		/// <summary>
		/// Handles only files whose source is this plugin, and ignores the rest. The upload item
		/// points at a copy made by CreateCopy and is marked DeleteOnCompletion, with the folder id
		/// taken from the file's parent.
		/// </summary>
		private void UploadSyncFile(object sender, UploadSyncFileEventArgs e)
		{
			if (e.SyncFile.FileItem.Source == FilePluginController.FILESOURCE_NAME)
			{
				e.BeginUpload();

				Item fileItem = e.SyncFile.FileItem;
				string path = e.CreateCopy();

				UploadItem uploadItem = new UploadItem
				                        	{
				                        		Name = fileItem.Description,
				                        		Destination = fileItem.Path,
				                        		CanBeCancelled = true,
				                        		FolderId = Helper.GetParentFolderId(fileItem),
				                        		Path = path,
				                        		DeleteOnCompletion = true
				                        	};

				FileUploader fileUploader = new FileUploader(uploadItem, _authenticationController, _crawler, _tagsUploader);
				SyncFileUploadPackage package = new SyncFileUploadPackage();
				package.EventArgs = e;
				package.FileUploader = fileUploader;
				package.AsyncFileUpload = uploadItem;
				package.IsUploadingBeforeExit = _syncFileController.IsUploadingBeforeExit;

				// The item appears in the progress dialog at once only when the sync controller is
				// already uploading before exit. Otherwise it uploads unseen until
				// ShowUploadProgress adds it.
				if (package.IsUploadingBeforeExit)
					CreateSyncFileUploadTask(uploadItem);

				_syncFileTaskScheduler.AddTask(package);

				lock (_uploadingSyncFilePackages)
				{
					_uploadingSyncFilePackages.Add(package);
				}
			}
		}

		/// <summary>
		/// Makes the progress form modal first, then works on a snapshot of pending packages. In
		/// exit mode, packages not yet shown are flagged and added to the dialog. The form is
		/// opened here only if no package was newly added in this call and at least one is pending.
		/// For example, two pending packages that were both already flagged open the form, while
		/// one unflagged package is added and the form is not opened.
		/// </summary>
		void ShowUploadProgress(object sender, EventArgs e)
		{
			// Make the upload progress form modal
			SetProgressFormModal(true);

			List<SyncFileUploadPackage> packages = null;

			lock (_uploadingSyncFilePackages)
			{
				// The list is copied under the lock so the loop below does not race with removals
				// in the task handler.
				packages = new List<SyncFileUploadPackage>(_uploadingSyncFilePackages);
			}

			bool allUploadsCompleted = false;

			if (_syncFileController.IsUploadingBeforeExit)
			{
				foreach (SyncFileUploadPackage package in packages)
				{
					if (!package.IsUploadingBeforeExit)
					{
						package.IsUploadingBeforeExit = true;
						CreateSyncFileUploadTask(package.AsyncFileUpload);
						allUploadsCompleted = true;
					}
				}
			}

			if (!allUploadsCompleted && packages.Count > 0)
				ShowProgressForm();
		}

		/// <summary>
		/// The finally block always removes the package and ends the sync event, even if Upload
		/// throws, so the sync controller is never left waiting. Success is passed only when the
		/// upload completed.
		/// </summary>
		private void UploadSyncFile(object sender, TaskStartEventArgs<SyncFileUploadPackage> e)
		{
			SyncFileUploadPackage package = e.Parameter;

			try
			{
				package.FileUploader.Upload();
			}
			finally
			{
				lock (_uploadingSyncFilePackages)
				{
					_uploadingSyncFilePackages.Remove(package);
				}

				package.EventArgs.EndUpload(package.AsyncFileUpload.Status == UploadStatus.Completed);
			}
		}

		/// <summary>
		/// Marshals the call to the sidebar's UI thread and returns before the form is shown.
		/// </summary>
		private void ShowProgressForm()
		{
			View.Sidebar.BeginInvoke((EventHandler)delegate
			                                       	{
			                                       		_progressDialog.ShowProgressForm();
			                                       	});
		}

		/// <summary>
		/// Like ShowProgressForm, this runs asynchronously on the sidebar's UI thread.
		/// </summary>
		private void SetProgressFormModal(bool value)
		{
			View.Sidebar.BeginInvoke((EventHandler)delegate
			                                       	{
			                                       		_progressDialog.SetProgressFormModal(value);
			                                       	});
		}
		#endregion

		/// <summary>
		/// Bundles what a sync upload task needs. IsUploadingBeforeExit is true once the item has
		/// been added to the progress dialog, which stops ShowUploadProgress from adding it twice.
		/// </summary>
		private sealed class SyncFileUploadPackage
		{
			private UploadSyncFileEventArgs _args;
			private FileUploader _fileUploader;
			private UploadItem _asyncFileUpload;
			private bool _isUploadingBeforeExit;

			public SyncFileUploadPackage()
			{
			}

			public UploadSyncFileEventArgs EventArgs
			{
				get { return _args; }
				set { _args = value; }
			}

			public FileUploader FileUploader
			{
				get { return _fileUploader; }
				set { _fileUploader = value; }
			}

			public UploadItem AsyncFileUpload
			{
				get { return _asyncFileUpload; }
				set { _asyncFileUpload = value; }
			}

			public bool IsUploadingBeforeExit
			{
				get { return _isUploadingBeforeExit; }
				set { _isUploadingBeforeExit = value; }
			}
		}
	}
}
