/*
 * Keeps local working copies of server items in sync. Opening an item downloads it into a
 * temporary folder for this run and launches it. A background listener thread then compares each
 * copy's last-write time and length with the snapshot taken at download, and raises UploadSyncFile
 * for copies that changed. The upload handler reports back through the event args' BeginUpload and
 * EndUpload, which move a file into and out of a FIFO queue that drives the tray icon animation
 * and a reset event. itemMap, each SyncFile's fields and the queue are shared by the UI thread,
 * download callbacks and the listener, so each is changed under its own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using log4net;

using Teldera.Entities;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Utility;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
	public class SyncFileController : BaseController
	{
		public const string NAME = "SyncFileController";

		/// <summary>
		/// Called with the item and the local path it must be written to; the returned download is
		/// watched through DownloadCompleted and shown in a progress form.
		/// </summary>
		public delegate IDownloadable DownloadHandler(Item fileItem, string filePath);

		#region Static Fields

		/// <summary>
		/// The constructor passes this list to the base class; Init then reads the
		/// ClosureController from the controllers it receives.
		/// </summary>
		private static readonly string[] supportedComponents = new string[] { ClosureController.NAME };
		private static readonly string INTENTION_TO_UPLOAD_SYNC_FILE_DIALOG = string.Concat("Some of the opening files have implication with PRX.", Environment.NewLine, "Do you want to upload then before closing the app?\n\n- Yes : upload the files and close the app.\n- No : don't upload and close the app.\n- Cancel : don't upload and don't close the app.");
		private static readonly string UPLOADING_TOOLTIP = "Có tệp đang được tải lên";
		private static readonly string UPLOAD_COMPLETED_TOOLTIP = "Đã tải lên xong. Nên bạn có thể đóng ứng dụng này bất cứ lúc nào.";
		private static readonly string UPLOAD_FAILED_TITLE = "Thất bại";
		/// <summary>
		/// Passed to ShowBalloonTip when the last queued upload succeeds.
		/// </summary>
		private static readonly int COMPLETED_TOOLTIP_TIMEOUT = 1000; // In milliseconds
		private static readonly string TEMP_FOLDER_NAME = "sync_files";

		#endregion

		/// <summary>
		/// Shared parent folder of the temporary folders of every run; Init's cleaner thread
		/// deletes its subfolders other than this run's.
		/// </summary>
		private readonly string temporaryFolder;
		/// <summary>
		/// Subfolder with a random name under temporaryFolder. It holds this run's downloads, each
		/// in its own random subfolder made by createDownloadePath.
		/// </summary>
		private readonly string applicationTemporaryFolder;

		#region Init Fields

		/// <summary>
		/// One SyncFile per opened item, looked up by the item as key. Entries are removed only
		/// when the user gives up a failed upload, and are rekeyed when an upload returns a new
		/// item.
		/// </summary>
		private readonly IDictionary<Item, SyncFile> itemMap = new Dictionary<Item, SyncFile>();
		/// <summary>
		/// Holds the progress form of each item whose download is still running. OpenFile uses it
		/// to bring that form forward instead of starting a second download.
		/// </summary>
		private readonly IDictionary<Item, OpenFileProgressForm> progressFormMap = new Dictionary<Item, OpenFileProgressForm>();
		// The queue purpose is to maintain fifo order when uploading.
		private readonly IList<SyncFile> uploadingQueue = new List<SyncFile>();

		// Background worker
		private readonly ManualResetEvent listenerWakingUp = new ManualResetEvent(false);
		/// <summary>
		/// Starts signalled because the queue starts empty. join resets it when the queue goes from
		/// empty to one entry, and exitFromUploading sets it again when the queue empties, so
		/// waitForUploadingCompleted blocks while any upload is running.
		/// </summary>
		private readonly ManualResetEvent uploadWakingUp = new ManualResetEvent(true);

		#endregion

		private Thread listener;
		private Thread cleaner;

		/// <summary>
		/// Both flags are volatile because the UI thread writes them and the listener thread reads
		/// them in its loop.
		/// </summary>
		private volatile bool isListening = false;
		private volatile bool isClosing = false;

		/// <summary>
		/// Tick counter from 0 to 4 for the icon animation; it is reset to 0 whenever the icon is
		/// switched.
		/// </summary>
		private int uploadingTooltipIcon;
		/// <summary>
		/// Ticks every 100 ms while uploads are queued. With the five-step counter the icon stays
		/// full for 400 ms and shrinks for 100 ms.
		/// </summary>
		private System.Timers.Timer uploadingToolTipTimer = new System.Timers.Timer { Interval = 100 };

		private ClosureController closure;

		public event EventHandler<UploadSyncFileEventArgs> UploadSyncFile;
		public event EventHandler<EventArgs> ShowUploadDialog;

		static readonly ILog LOGGER = LogManager.GetLogger(typeof(SyncFileController));

		public SyncFileController()
			: base(ApplicationUiController.NAME, supportedComponents)
		{
			temporaryFolder = FileUtility.GetTempFolder(TEMP_FOLDER_NAME);
			// Each run gets a fresh random subfolder, so the cleaner can tell this run's files
			// from those left by earlier runs.
			applicationTemporaryFolder = FileUtility.GetFolder(temporaryFolder, Path.GetRandomFileName());
		}

		public bool IsUploadingBeforeExit
		{
			get { return isClosing; }
		}

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(model, view, controllers);

			// Throws if the controllers passed in have no ClosureController entry; the closing
			// handler is needed to hold the app open for pending uploads.
			closure = (ClosureController) controllers[ClosureController.NAME];
			closure.ApplicationClosing += this.onApplicationClosing;

			uploadingToolTipTimer.Elapsed += onUploadingToolTipTimerElapsed;
			// The tray icon is a window under Mono, which only the sidebar's thread may change.
			uploadingToolTipTimer.SynchronizingObject = view.Sidebar;

			// Clean the old temporary folders.
			cleaner = new Thread(() =>
			{
				// Directory.GetDirectories returns full paths, so the comparison below can skip
				// this run's own folder.
				foreach (string tempFolder in Directory.GetDirectories(temporaryFolder))
				{
					string folder = Path.Combine(temporaryFolder, tempFolder);
					if (folder != applicationTemporaryFolder)
					{
						deleteFolder(folder);
					}
				}
			});
			// The lowest priority and background flag let the cleanup run without holding up the
			// UI or keeping the process alive; Dispose still joins it.
			cleaner.Priority = ThreadPriority.Lowest;
			cleaner.IsBackground = true;
			cleaner.Start();
		}

		public override void Dispose()
		{
			// The teardown runs only once, while base.Dispose is called every time.
			if (!Disposed)
			{
				closure.ApplicationClosing -= this.onApplicationClosing;

				uploadingToolTipTimer.Elapsed -= onUploadingToolTipTimerElapsed;
				uploadingToolTipTimer.Enabled = false;

				// Joins the listener thread, so Dispose waits for a scan that is in progress.
				// isClosing is not set here, so no closing uploads start.
				stopListener();

				if (cleaner.IsAlive)
				{
					cleaner.Join();
				}
			}

			base.Dispose();
		}

		/// <summary>
		/// The status picks one action. None downloads. Downloading brings the running progress
		/// form forward. Synchronized, when the file on disk still matches and no other process
		/// holds it, downloads again. Any other case, such as Dirty, Uploading or a file held open,
		/// opens the local copy as it is so local edits are not overwritten.
		/// </summary>
		public void OpenFile(Item fileItem, bool isReadonly, DownloadHandler downloadHandler)
		{
			ArgumentValidator.ValidateNotNull(fileItem, "fileItem");
			ArgumentValidator.ValidateNotNull(downloadHandler, "downloadHandler");

			// Creates the SyncFile on the first open of an item, or reuses the existing one for a
			// reopen.
			SyncFile syncFile = getSyncFile(fileItem);

			lock (syncFile)
			{
				// The read-only choice of the latest open is applied to this download and to later
				// scans; refreshStatus skips read-only copies.
				syncFile.IsReadonly = isReadonly;

				if (syncFile.Status == SyncFileStatus.None)
				{
					LOGGER.DebugFormat("Downloading and opening [Item: {0} - {1}].", fileItem.Path, fileItem.Description);
					downloadAndOpen(syncFile, downloadHandler);
				}
				else if (syncFile.Status == SyncFileStatus.Downloading)
				{
					LOGGER.DebugFormat("Still downloading [Item: {0} - {1}].", fileItem.Path, fileItem.Description);
					showProgressFor(fileItem);
				}
				else if (syncFile.Status == SyncFileStatus.Synchronized
								&& refreshStatus(syncFile).Status == SyncFileStatus.Synchronized
								&& !isFileBusy(syncFile.LocalFilePath))
				{
					LOGGER.DebugFormat("Re-downloading and opening [Item: {0} - {1}].", fileItem.Path, fileItem.Description);
					downloadAndOpen(syncFile, downloadHandler);
				}
				else
				{
					LOGGER.DebugFormat("Directly opening [Item: {0} - {1}].", fileItem.Path, fileItem.Description);
					FileUtility.Open(syncFile.LocalFilePath);
				}
			}

			// The listener thread starts on the first open and then keeps running until it is
			// stopped.
			wakeUpListenerIfNecessary();
		}

		protected virtual void OnUploadSyncFile(UploadSyncFileEventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");
			if (UploadSyncFile != null)
			{
				UploadSyncFile(this, e);
			}
		}

		protected virtual void OnShowUploadDialog(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");
			if (ShowUploadDialog != null)
			{
				ShowUploadDialog(this, e);
			}
		}

		/// <summary>
		/// Gives a yes/no answer used by OpenFile before it downloads over a local copy and by the
		/// upload timing check.
		/// </summary>
		private bool isFileBusy(string filePath)
		{
			try
			{
				// Opening with FileShare.None fails while another process has the file open. Read
				// access is enough for that, so a read-only copy is not taken as busy. Any
				// exception counts as busy, including a missing file.
				using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None)) { }
				return false;
			}
			catch (Exception)
			{
				return true;
			}
		}

		private void showProgressFor(Item fileItem)
		{
			// Returns null once onDowloadingComplete has removed the form, so nothing happens in
			// that case.
			OpenFileProgressForm formForItem = getProgressFormForItem(fileItem);
			if (formForItem != null)
			{
				if (formForItem.WindowState == FormWindowState.Minimized)
				{
					formForItem.WindowState = FormWindowState.Normal;
				}

				formForItem.Activate();
			}
		}

		/// <param name="syncFile">Should be locked by caller</param>
		private void downloadAndOpen(SyncFile syncFile, DownloadHandler downloadHandler)
		{
			// Keep the previous status so it can be restored when the download is cancelled or fails.
			SyncFileStatus status = syncFile.Status;
			// Marking Downloading while the lock is held makes a second OpenFile for the same item
			// only show progress.
			syncFile.Status = SyncFileStatus.Downloading;

			if (syncFile.LocalFilePath == null)
			{
				// The first download of an item gets a new random folder. Later downloads reuse
				// the same path, so the application that opened it sees the same file.
				syncFile.LocalFilePath = createDownloadePath(syncFile.FileItem.Description);
				LOGGER.DebugFormat("Created magic file path {0}.", syncFile.LocalFilePath);
			}
			else if (File.Exists(syncFile.LocalFilePath))
			{
				// A copy opened read-only before is made writable, so the download can replace it.
				File.SetAttributes(syncFile.LocalFilePath, File.GetAttributes(syncFile.LocalFilePath) & ~FileAttributes.ReadOnly);
			}

			// The completion handler captures the status from before the download, so a cancelled
			// or failed download can put it back.
			IDownloadable downloadable = downloadHandler(syncFile.FileItem, syncFile.LocalFilePath);
			downloadable.DownloadCompleted += delegate(object sender, DownloadCompletedEventArgs e)
			{
				onDowloadingComplete(syncFile, status, downloadable, e);
			};

			OpenFileProgressForm form = new OpenFileProgressForm(downloadable, syncFile.FileItem.Description);
			setProgressFormForItem(syncFile.FileItem, form);
			// Owned by the sidebar window. It is shown without blocking, so OpenFile returns while
			// the download continues.
			form.Show(base.View.Sidebar);
		}

		/// <param name="status">Only use this for restoring when cancel happens.</param>
		private void onDowloadingComplete(SyncFile syncFile, SyncFileStatus status,
							IDownloadable downloadable, DownloadCompletedEventArgs e)
		{
			try
			{
				// The form mapping is removed first, so a later OpenFile cannot activate a form
				// whose download is finished.
				setProgressFormForItem(syncFile.FileItem, null);

				lock (syncFile)
				{
					// Cancel and error both restore the earlier status. A failed re-download of a
					// Synchronized file stays Synchronized and keeps its old snapshot.
					if (e.Cancelled)
					{
						syncFile.Status = status;

						LOGGER.DebugFormat("Downloading [Item: {0} - {1}] has benn cancelled (restored status is {2}).",
							syncFile.FileItem.Path, syncFile.FileItem.Description, status);
					}
					else if (e.Error != null)
					{
						syncFile.Status = status;
						LOGGER.DebugFormat("Unexpected downloading error [Item: {0} - {1}] with restored status {2} (exception {3}).",
							syncFile.FileItem.Path, syncFile.FileItem.Description, status, e.Error);
					}
					else
					{
						syncFile.Status = SyncFileStatus.Synchronized;
						// DownloadTime is later used by isReadyToUploadOnListenerObservation,
						// together with a 3000 ms margin, to spot writes made right after the
						// download.
						syncFile.DownloadTime = DateTime.Now;

						FileInfo fileInfo = new FileInfo(syncFile.LocalFilePath);
						// The last-write time and length after download become the base that
						// refreshStatus compares against. Clearing the history means the file
						// counts as unchanged.
						syncFile.BaseSnapshot = new SyncFileSnapshot(fileInfo.LastWriteTime, fileInfo.Length);
						syncFile.Snapshots.Clear();

						// Happy result.
						if (syncFile.IsReadonly)
						{
							// A failure to set the attribute is only logged; the file is still
							// opened.
							try
							{
								FileAttributes attribs = File.GetAttributes(syncFile.LocalFilePath);
								File.SetAttributes(syncFile.LocalFilePath, attribs | FileAttributes.ReadOnly);
							}
							catch (Exception exception)
							{
								LOGGER.Error("Exception when setting READ ONLY attribute.", exception);
							}
						}

						FileUtility.Open(syncFile.LocalFilePath);

						LOGGER.DebugFormat("Downloading [Item: {0} - {1}] has been opened [File: {2}].",
							syncFile.FileItem.Path, syncFile.FileItem.Description, syncFile.LocalFilePath);
					}
				}
			}
			finally
			{
				// The download is disposed on every path, including exceptions from opening the
				// file.
				downloadable.Dispose();
			}
		}

		/// <summary>
		/// Deletes depth-first: subfolders, then files, then the folder itself. Read-only
		/// attributes are cleared first, because the read-only download setting leaves them on.
		/// Each failure is logged and skipped, so a locked file leaves its folder behind without
		/// stopping the rest.
		/// </summary>
		private void deleteFolder(string folder)
		{
			foreach (string subFolder in Directory.GetDirectories(folder))
			{
				string subFolderPath = Path.Combine(temporaryFolder, subFolder);
				deleteFolder(subFolderPath);
			}

			foreach (string file in Directory.GetFiles(folder))
			{
				string filePath = Path.Combine(folder, file);
				try
				{
					FileAttributes attribs = File.GetAttributes(filePath);
					if ((attribs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						File.SetAttributes(filePath, attribs & ~FileAttributes.ReadOnly);
					}
					File.Delete(filePath);
				}
				catch (Exception ex)
				{
					LOGGER.DebugFormat("Unable to delete file {0} ({1}).", filePath, ex);
				}
			}

			try
			{
				Directory.Delete(folder);
			}
			catch (Exception ex)
			{
				LOGGER.DebugFormat("Unable to delete folder {0} ({1}).", folder, ex);
			}
		}

		/// <summary>
		/// Uses only the last segment of the description as the file name, under a new random
		/// subfolder. For example "docs/plan.xml" becomes &lt;app temp&gt;/&lt;random&gt;/plan.xml.
		/// </summary>
		private string createDownloadePath(string description)
		{
			string tempFolder = Path.Combine(applicationTemporaryFolder, Path.GetRandomFileName());
			string filePath = Path.Combine(tempFolder, Path.GetFileName(description));
			string fullFilePath = Path.GetFullPath(filePath);
			// The name must be non-empty, and its full path must sit directly in the new
			// subfolder, compared without regard to case. A description such as "docs/" has no
			// file name and is rejected before any folder is created.
			if (string.IsNullOrEmpty(Path.GetFileName(fullFilePath))
				|| !string.Equals(Path.GetDirectoryName(fullFilePath), Path.GetFullPath(tempFolder), StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("The description is not a valid file name.", "description");
			}

			// The folder is created only after the check passes, so a rejected description leaves
			// nothing on disk.
			Directory.CreateDirectory(tempFolder);
			return filePath;
		}

		private void wakeUpListenerIfNecessary()
		{
			// isListening is set before the thread starts, so a second call made while the thread
			// is starting does not create another one.
			if (!isListening)
			{
				isListening = true;
				listener = new Thread(() =>
				{
					LOGGER.DebugFormat("Listener starting...");
					while (isListening)
					{
						// Wakes every 10 seconds, or at once when a stop sets the event. The event
						// is never reset, so after a stop the loop finishes straight away.
						listenerWakingUp.WaitOne(10000, false);
						if (isListening)
						{
							// Passing true holds back files that may still be in the middle of a
							// save.
							scanAndUploadSyncFilesIfSnapshotChanged(getSyncFilesInvolved(), true);
						}
					}

					if (isClosing)
					{
						LOGGER.DebugFormat("Closing with uploads...");
						// The queue is copied before new uploads are raised, so it holds only the
						// uploads already running when closing began.
						IList<SyncFile> syncFilesAtClosing = getUploadingQueue();

						// Closing uploads every changed file without the saving delay, then waits
						// until the queue is empty. The second pass over the earlier queue picks
						// up files whose running upload failed and returned them to Dirty.
						scanAndUploadSyncFilesIfSnapshotChanged(getSyncFilesInvolved(), false);
						waitForUploadingCompleted();

						LOGGER.DebugFormat("Uploading all involved closing sync files...");
						scanAndUploadSyncFilesIfSnapshotChanged(syncFilesAtClosing, false);
						waitForUploadingCompleted();

						// Ensure we skip the closing intercept from the previous cancellation (in the middle).
						if (base.View.SidebarSliver.InvokeRequired)
						{
							// Closing must run on the UI thread that owns the sidebar.
							// CloseWithoutPrompt is used because onApplicationClosing would
							// otherwise cancel the close again while isClosing is true.
							base.View.SidebarSliver.BeginInvoke(new MethodInvoker(closure.CloseWithoutPrompt));
						}
						else
						{
							closure.CloseWithoutPrompt();
						}
					}

					LOGGER.DebugFormat("Listener stopped.");
				});
				listener.Priority = ThreadPriority.Lowest;
				listener.IsBackground = true;
				listener.Start();
			}
		}

		/// <summary>
		/// Used by Dispose: it ends the thread and waits for it, with no closing uploads.
		/// </summary>
		private void stopListener()
		{
			if (isListening)
			{
				isListening = false;
				listenerWakingUp.Set();
				
				listener.Join();
			}
		}

		/// <summary>
		/// Listener will soon receive the closing event, so just send request to it.
		/// </summary>
		private void stopListenerImmediately()
		{
			if (isListening)
			{
				isListening = false;
				isClosing = true;
				
				listenerWakingUp.Set();
			}
		}

		/// <summary>
		/// Files already Uploading are only counted. Synchronized or Dirty files are refreshed
		/// first, and those still Dirty are collected. With onlyNeedToUploadIfNotReadonly true, a
		/// Dirty file is raised only when isReadyToUploadOnListenerObservation returns false.
		/// </summary>
		private void scanAndUploadSyncFilesIfSnapshotChanged(IList<SyncFile> syncFiles, bool onlyNeedToUploadIfNotReadonly)
		{
			int involvedCount = 0;
			IList<SyncFile> syncFilesReqiredUploading = new List<SyncFile>();
			foreach (SyncFile syncFile in syncFiles)
			{
				lock (syncFile)
				{
					if (syncFile.Status == SyncFileStatus.Uploading)
					{
						involvedCount++;
					}
					else if (syncFile.Status == SyncFileStatus.Synchronized || syncFile.Status == SyncFileStatus.Dirty)
					{
						if (refreshStatus(syncFile).Status == SyncFileStatus.Dirty)
						{
							involvedCount++;
							if (!(onlyNeedToUploadIfNotReadonly && isReadyToUploadOnListenerObservation(syncFile)))
							{
								syncFilesReqiredUploading.Add(syncFile);
							}
						}
					}
				}
			}

			LOGGER.DebugFormat("There are {0} sync files involved, {1} in uploading(changed) state, {2} required uploading.",
							syncFiles.Count, involvedCount, syncFilesReqiredUploading.Count);

			// Events are raised after all locks are released, because handlers call back into
			// BeginUpload, which locks the SyncFile again.
			foreach (SyncFile syncFile in syncFilesReqiredUploading)
			{
				OnUploadSyncFile(new UploadSyncFileEventArgs_(syncFile, this));
			}
		}

		/// <summary>
		/// Used by the closing handler to decide whether to ask the user. It answers true at the
		/// first file that is Dirty or Uploading, or that has become Dirty since it was last
		/// checked.
		/// </summary>
		private bool isExistUploadInvolvedSyncFile()
		{
			IList<SyncFile> syncFiles = getSyncFilesInvolved();

			foreach (SyncFile syncFile in syncFiles)
			{
				lock (syncFile)
				{
					if (syncFile.Status == SyncFileStatus.Dirty || syncFile.Status == SyncFileStatus.Uploading)
					{
						return true;
					}
					if (syncFile.Status == SyncFileStatus.Synchronized && refreshStatus(syncFile).Status == SyncFileStatus.Dirty)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <param name="syncFile">Should be locked by caller.</param>
		private SyncFile refreshStatus(SyncFile syncFile)
		{
			// Read-only copies keep their status. For writable copies the current last-write time
			// and length are compared with BaseSnapshot. A match means Synchronized and clears the
			// history. A change means Dirty, and the snapshot is appended unless it equals the
			// last one kept.
			if (!syncFile.IsReadonly)
			{
				IList<SyncFileSnapshot> snapshots = syncFile.Snapshots;
				FileInfo fileInfo = new FileInfo(syncFile.LocalFilePath);
				SyncFileSnapshot snapshot = new SyncFileSnapshot(fileInfo.LastWriteTime, fileInfo.Length);
				if (syncFile.BaseSnapshot.Equals(snapshot))
				{
					syncFile.Status = SyncFileStatus.Synchronized;
					snapshots.Clear();
				}
				else
				{
					syncFile.Status = SyncFileStatus.Dirty;
					// For example, base (10:00, 500 bytes) and file now (10:05, 520 bytes) gives
					// Dirty with history [(10:05, 520)]. The same values on the next scan add
					// nothing.
					if (snapshots.Count == 0 || !snapshots[snapshots.Count - 1].Equals(snapshot))
					{
						snapshots.Add(snapshot);
					}
				}
			}

			return syncFile;
		}

		/// <summary>
		/// Calculate the possibility of the sync file is not saved finishly.
		/// Result: true (wait), false (upload)
		/// </summary>
		private bool isReadyToUploadOnListenerObservation(SyncFile syncFile)
		{
			SyncFileSnapshot snapshot = syncFile.Snapshots[syncFile.Snapshots.Count - 1];

			// The saving allowance is one millisecond per 20 bytes, capped at 600,000 ms (ten
			// minutes). A 1,000,000-byte file gets 50,000 ms.
			long waitForSavingProcess = Math.Min(60 * 1000 * 10, snapshot.Size / 20);

			// In milliseconds
			long passedEventIntervalAfterObservation = (DateTime.Now.Ticks - snapshot.ModifiedDate.Ticks) / TimeSpan.TicksPerMillisecond;
			// Following that example, a change made 20 seconds ago leaves 30,000 ms, so the upload
			// is postponed and the log shows 30 seconds.
			long remained = waitForSavingProcess - passedEventIntervalAfterObservation;
			if (remained > 0)
			{
				LOGGER.DebugFormat("Postpone {0} which may be under saving process (changed at {1} and remained {2} seconds).",
					syncFile.FileItem.Description, snapshot.ModifiedDate, remained / 1000);
				return true;
			}

			DateTime downloadTime = syncFile.DownloadTime.AddMilliseconds(3000);
			// A write within 3 seconds of the download, while the file is still held, also
			// postpones the upload.
			if (downloadTime > snapshot.ModifiedDate && isFileBusy(syncFile.LocalFilePath))
			{
				LOGGER.DebugFormat("{0} has downloaded at {1} but modified at {2} and environment applications don't hold the file, so set ready.",
					syncFile.FileItem.Description, syncFile.DownloadTime, snapshot.ModifiedDate);

				return true;
			}

			return false;
		}

		private void onApplicationClosing(object sender, ApplicationClosingEventArgs e)
		{
			// Skips the close when another handler has already intercepted it.
			if (!e.Intercept)
			{
				if (!isClosing)
				{
					if (isExistUploadInvolvedSyncFile())
					{
						// Changed copies exist. Yes cancels this close, marks closing, shows the
						// upload dialog and hands over to the listener, which closes the app once
						// the uploads finish. Cancel only cancels the close. No lets the app close
						// without uploading.
						e.Intercept = true;

						DialogResult result = MessageBox.Show(base.View.SidebarSliver, INTENTION_TO_UPLOAD_SYNC_FILE_DIALOG,
							"Tải lên tự động", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
						if (result == DialogResult.Yes)
						{
							e.Cancel = true;

							isClosing = true;

							OnShowUploadDialog(EventArgs.Empty);

							stopListenerImmediately();

							// forceToNormal puts back the normal tray icon even while uploads are
							// queued during closing.
							changeUploadTooltipIcon(true);
						}
						else if (result == DialogResult.Cancel)
						{
							e.Cancel = true;
						}
					}
				}
				else
				{
					// A close requested while closing uploads are running is held back, and the
					// upload dialog is shown again.
					e.Intercept = true;
					e.Cancel = true;

					OnShowUploadDialog(EventArgs.Empty);
				}
			}
		}

		private SyncFile getSyncFile(Item item)
		{
			SyncFile syncFile;

			// Locks are always taken itemMap first, then the SyncFile, here and in
			// changeSyncFilePath.
			lock (itemMap)
			{
				if (!itemMap.ContainsKey(item))
				{
					syncFile = new SyncFile(item);
					itemMap[item] = syncFile;
				}
				else
				{
					syncFile = itemMap[item];
					lock(syncFile)
					{
						// Need a new data object to inform the different path name comparing existed map entry path name.
						syncFile.FileItem = item;
					}
				}
			}

			return syncFile;
		}

		private IList<SyncFile> getSyncFilesInvolved()
		{
			IList<SyncFile> ret;

			lock (itemMap)
			{
				// A copy of the values, so scans can walk it and lock each file without holding
				// itemMap.
				ret = new List<SyncFile>(itemMap.Values);
			}

			return ret;
		}

		/// <summary>
		/// Rekeys the entry under the item returned by the upload. It does nothing when the entry
		/// was already removed, for example after a failed upload was dropped.
		/// </summary>
		private void changeSyncFilePath(SyncFile syncFile, Item newItem)
		{
			lock (itemMap)
			{
				if (itemMap.ContainsKey(syncFile.FileItem))
				{
					itemMap.Remove(syncFile.FileItem);
					
					lock (syncFile)
					{
						syncFile.FileItem = newItem;
					}
					
					itemMap[newItem] = syncFile;
				}
			}
		}

		private OpenFileProgressForm getProgressFormForItem(Item item)
		{
			lock (progressFormMap)
			{
				if (progressFormMap.ContainsKey(item))
				{
					return progressFormMap[item];
				}
			}

			return null;
		}

		private void setProgressFormForItem(Item item, OpenFileProgressForm progress)
		{
			lock (progressFormMap)
			{
				if (progress == null)
				{
					progressFormMap.Remove(item);
				}
				else
				{
					progressFormMap[item] = progress;
				}
			}
		}

		/// <summary>
		/// Called through BeginUpload. The first entry in the queue resets uploadWakingUp and
		/// starts the tray animation, except during closing, when the icon stays normal.
		/// </summary>
		private void join(SyncFile syncFile)
		{
			lock (syncFile)
			{
				syncFile.Status = SyncFileStatus.Uploading;
			}

			lock (uploadingQueue)
			{
				uploadingQueue.Add(syncFile);
				if (uploadingQueue.Count == 1)
				{
					uploadWakingUp.Reset();

					if (!isClosing)
					{
						changeUploadTooltipIcon(false);
					}
				}
			}
		}

		/// <summary>
		/// toDiscard is the upload's success flag. Success makes the last observed snapshot the new
		/// base and marks the file Synchronized.
		/// </summary>
		private void exitFromUploading(SyncFile syncFile, bool toDiscard)
		{
			if (toDiscard)
			{
				lock (syncFile)
				{
					syncFile.BaseSnapshot = syncFile.Snapshots[syncFile.Snapshots.Count - 1];
					syncFile.Snapshots.Clear();
					syncFile.Status = SyncFileStatus.Synchronized;
				}
			}
			else
			{
				// On failure the dialog runs on the sidebar thread, and Invoke blocks the calling
				// upload thread until the user answers.
				this.View.Sidebar.Invoke((MethodInvoker)delegate
				{
					 SyncFileUploadFailureDialog dialog = new SyncFileUploadFailureDialog();
					 DialogResult result = dialog.ShowDialog(this.View.Sidebar, syncFile.FileItem.Description, !isClosing);
					 // Yes offers to save the local copy elsewhere. A successful copy drops the
					 // item from tracking; an error is shown and falls through.
					 if (result == DialogResult.Yes)
					 {
						 SaveFileDialog saveDialog = new SaveFileDialog();
						 string ext = StringUtility.SafeSubstring(FileUtility.GetExtension(syncFile.FileItem.Description), 0, -1);
						 saveDialog.Filter = string.Format("XML (*.{0})|*.{0}|Tất cả|*.*", ext);
						 saveDialog.OverwritePrompt = true;
						 saveDialog.FileName = syncFile.FileItem.Description;

						 if (saveDialog.ShowDialog(this.View.Sidebar) == DialogResult.OK)
						 {
							 string filePath = saveDialog.FileName;
							 try
							 {
								 File.Copy(syncFile.LocalFilePath, filePath, true);
								 FileUtility.ShowInExplorer(filePath);

								 lock (itemMap)
								 {
									 itemMap.Remove(syncFile.FileItem);
								 }
								 return;
							 }
							 catch (Exception ex)
							 {
								 MessageBox.Show(this.View.Sidebar, ex.Message, UPLOAD_FAILED_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
							 }
						 }
					 }
					 else if (result == DialogResult.No)
					 {
						 lock (itemMap)
						 {
							 itemMap.Remove(syncFile.FileItem);
						 }
						 return;
					 }

					 // Fall-through...
					 lock (syncFile)
					 {
						 // Any other answer, a cancelled save dialog or a failed copy leaves the
						 // file Dirty, so the next scan tries the upload again.
						 syncFile.Status = SyncFileStatus.Dirty;
					 }
				 });
			}

			lock (uploadingQueue)
			{
				// Runs after every outcome above, because the returns only leave the delegate.
				// Emptying the queue sets uploadWakingUp so waitForUploadingCompleted can return.
				uploadingQueue.Remove(syncFile);
				if (uploadingQueue.Count == 0)
				{
					uploadWakingUp.Set();

					if (!isClosing)
					{
						changeUploadTooltipIcon(false);
						if (toDiscard)
						{
							// The balloon names only the last file to leave the queue. It is a window under Mono,
							// so the sidebar's thread shows it.
							base.View.Sidebar.BeginInvoke(new MethodInvoker(delegate { this.View.SystemTrayItems.Icon.ShowBalloonTip(COMPLETED_TOOLTIP_TIMEOUT, UPLOAD_COMPLETED_TOOLTIP,
									syncFile.FileItem.Description, ToolTipIcon.Info); }));
						}
					}
				}
			}
		}

		private IList<SyncFile> getUploadingQueue()
		{
			IList<SyncFile> ret;

			lock (uploadingQueue)
			{
				ret = new List<SyncFile>(uploadingQueue);
			}

			return ret;
		}

		/// <summary>
		/// Blocks the listener thread without a timeout until the upload queue is empty.
		/// </summary>
		private void waitForUploadingCompleted()
		{
			uploadWakingUp.WaitOne();
		}

		private void changeUploadTooltipIcon(bool forceToNormal)
		{
			// Sends the work to the sidebar's thread and returns, because the tray icon may only
			// be changed there.
			if (base.View.Sidebar.InvokeRequired)
			{
				base.View.Sidebar.BeginInvoke(new MethodInvoker(delegate { changeUploadTooltipIcon(forceToNormal); }));
				return;
			}
			if (uploadingQueue.Count > 0 && !forceToNormal)
			{
				base.View.SystemTrayItems.Icon.Icon = base.View.SystemTrayItems.UploadingIcon;
				base.View.SystemTrayItems.Icon.Text = UPLOADING_TOOLTIP;
				uploadingTooltipIcon = 0;

				uploadingToolTipTimer.Enabled = true;
			}
			else
			{
				uploadingToolTipTimer.Enabled = false;

				base.View.SystemTrayItems.Icon.Icon = base.View.SystemTrayItems.NormalIcon;
				base.View.SystemTrayItems.Icon.Text = ApplicationUiController.TOOLTIP_TITLE;
				uploadingTooltipIcon = 0;
			}
		}

		private void onUploadingToolTipTimerElapsed(object sender, EventArgs eventArgs)
		{
			// The counter steps through 0 to 4. Step 4 shows the shrunk icon and step 0 brings
			// back the full one.
			uploadingTooltipIcon = (uploadingTooltipIcon + 1) % 5;
			switch (uploadingTooltipIcon)
			{
				case 0:
					 base.View.SystemTrayItems.Icon.Icon = base.View.SystemTrayItems.UploadingIcon;
					 break;
				case 4:
					 base.View.SystemTrayItems.Icon.Icon = base.View.SystemTrayItems.UploadingIconShrinked;
					 break;
			}
		}

		/// <summary>
		/// Event args handed to UploadSyncFile handlers. The handler reports the upload's start,
		/// end and copies through these overrides back to the controller that raised the event.
		/// </summary>
		private sealed class UploadSyncFileEventArgs_: UploadSyncFileEventArgs
		{
			readonly SyncFileController outer;

			public UploadSyncFileEventArgs_(SyncFile syncFile, SyncFileController outer)
				: base(syncFile)
			{
				this.outer = outer;
			}

			public override void BeginUpload()
			{
				LOGGER.DebugFormat("Callbacked from application for uploading {0}.", SyncFile.FileItem.Description);
				outer.join(SyncFile);
			}

			/// <summary>
			/// A successful upload that returns a new item also rekeys the file under that item.
			/// </summary>
			public override void EndUpload(bool success, Item newItem)
			{
				LOGGER.DebugFormat("Callbacked from application for end of uploading {0} with status {1}.",
					SyncFile.FileItem.Description, success);
				outer.exitFromUploading(SyncFile, success);
				if (success && newItem != null)
				{
					outer.changeSyncFilePath(SyncFile, newItem);
				}
			}

			public override void EndUpload(bool success)
			{
				this.EndUpload(success, null);
			}

			/// <summary>
			/// Copies the local file into a new random folder with the same file name and returns
			/// the new path. The folder is new each time, so File.Copy without overwrite finds no
			/// existing file there.
			/// </summary>
			public override string CreateCopy()
			{
				string filePath = outer.createDownloadePath(SyncFile.FileItem.Description);
				File.Copy(SyncFile.LocalFilePath, filePath);

				return filePath;
			}
		}
	}
}
