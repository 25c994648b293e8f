/*
 * Uploads one local file or a whole folder tree to Box for a queued UploadItem, and reports
 * progress, status and errors back on that item. Upload picks the path: a folder is created
 * remotely through the Crawler and filled recursively by UploadFolder, while a single file goes
 * straight to UploadFile. UploadFile starts an asynchronous WebClient upload and blocks until
 * UploadFileCompleted hands back the result, then parses the XML reply into an Item registered
 * with the Crawler. Cancellation sets a flag under mSyncRoot and cancels the active client. Tags
 * and a shared link are attached only to uploads still in progress at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Xml;
using log4net;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.Uploader;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
	public class FileUploader
	{
		#region Constructors

		public FileUploader(UploadItem uploadItem, AuthenticationController authController, Crawler crawler,
			TagsUploader tagsUploader)
		{
			ArgumentValidator.ValidateNotNull(uploadItem, nameof(uploadItem));
			ArgumentValidator.ValidateNotNull(authController, nameof(authController));
			ArgumentValidator.ValidateNotNull(crawler, nameof(crawler));
			ArgumentValidator.ValidateNotNull(tagsUploader, nameof(tagsUploader));

			mUploadItem = uploadItem;
			mAuthController = authController;
			mCrawler = crawler;
			mTagsUploader = tagsUploader;
			mSizeUploaded = 0;
			// Computed once, recursively for folders, and used as the denominator for PercentDone.
			mSizeTotal = GetSize(uploadItem.Path);

			// Cancellation can arrive while Upload is blocked waiting for a transfer, so
			// CancelUpload coordinates with Upload and UploadFile through mSyncRoot.
			uploadItem.UserCancelled += (e, a) => CancelUpload();
		}

		#endregion Constructors

		#region Fields

		private static readonly ILog Logger = LogManager.GetLogger(typeof(FileUploader));

		/// <summary>
		/// Maps the share flag to the query-string value in the upload request; only the true entry
		/// is used below.
		/// </summary>
		private readonly IDictionary<bool, string> mSharedLink = new Dictionary<bool, string>
    {
        { false, "0" },
        { true, "1" },
    };

		private readonly UploadItem mUploadItem;

		private readonly AuthenticationController mAuthController;

		private readonly object mSyncRoot = new object();

		private readonly TagsUploader mTagsUploader;

		/// <summary>
		/// Bytes of files already finished within a folder upload. The current file's BytesSent is
		/// added to this to compute overall progress.
		/// </summary>
		private long mSizeUploaded;

		private readonly long mSizeTotal;

		private readonly Crawler mCrawler;

		private bool mCancelled;

		/// <summary>
		/// Client for the transfer in flight, kept so CancelUpload can cancel it; it is only
		/// assigned under mSyncRoot.
		/// </summary>
		private EnhancedWebClient mWebClient;

		/// <summary>
		/// Set by UploadFileCompleted and waited on by UploadFile, which allows one outstanding
		/// transfer per instance at a time.
		/// </summary>
		private readonly AutoResetEvent mFileUploaded = new AutoResetEvent(false);

		private readonly CallAbortSignal mAbortSignal = new CallAbortSignal();

		private UploadFileCompletedEventArgs mUploadFileCompletedEventArgs;

		#endregion Fields

		#region Public Methods

		public void Upload()
		{
			Logger.DebugFormat("Entering Upload() '{0}'", mUploadItem.Path);

			BoxnetFolder childFolder = null;
			BoxnetFolder parentFolder = mCrawler.LastCrawledFolder.FindFolderByID(mUploadItem.FolderId);

			try
			{
				// The status becomes InProgress only if no cancel came first. An earlier cancel
				// makes CancelUpload mark the item Cancelled, so the check below skips all the
				// work.
				lock (mSyncRoot)
				{
					if (!mCancelled)
					{
						mUploadItem.Status = UploadStatus.InProgress;
					}
				}

				if (mUploadItem.Status == UploadStatus.InProgress)
				{
					Target tagsApiTarget;
					long fileOrFolderID = 0;
					string sharedToken = null;

					if (FileUtility.IsFolder(mUploadItem.Path))
					{
						// The top-level folder is created here so its id and shared link are
						// available for tagging. UploadFolder receives it non-null and skips
						// creating it.
						childFolder = mCrawler.CreateFolder(parentFolder, mUploadItem.Name);
						childFolder.Parent = parentFolder;

						tagsApiTarget = Target.Folder;
						fileOrFolderID = childFolder.Id;
						sharedToken = childFolder.SharedLink;

						UploadFolder(mUploadItem.Path, parentFolder, childFolder);
					}
					else
					{
						tagsApiTarget = Target.File;

						Teldera.Entities.Item item = UploadFile(mUploadItem.Path,
							mUploadItem.Name,
							mUploadItem.FolderId,
							mUploadItem.Destination);

						// UploadFile returns null only when cancelled, which leaves the id at 0
						// and no shared token.
						if (item != null)
						{
							fileOrFolderID = long.Parse(item.Id);
							sharedToken = Helper.GetSharedToken(item);
						}
					}

					// Checked again because cancelling during a transfer moves the status to
					// Cancelled.
					if (mUploadItem.Status == UploadStatus.InProgress)
					{
						mTagsUploader.Add(tagsApiTarget, fileOrFolderID, mUploadItem.TagNames, mUploadItem.Description);

						if (string.IsNullOrEmpty(sharedToken))
						{
							mUploadItem.Errors.Add(new ErrorInfo
							{
								ItemName = mUploadItem.Name,
								Message = Global.SharedLinkFailMsg
							});
						}
						else
						{
							mUploadItem.StatusLink = BoxnetApi.GetSharedLink(sharedToken);
						}

						// Errors may already hold per-file failures from UploadFolder or the
						// missing-link entry just added; either one gives CompletedWithErrors.
						mUploadItem.Status = mUploadItem.Errors.Count > 0 ? UploadStatus.CompletedWithErrors : UploadStatus.Completed;
					}
				}
			}
			catch (Exception e)
			{
				mUploadItem.Errors.Add(new ErrorInfo
				{
					ItemName = mUploadItem.Name,
					Error = e
				});

				mUploadItem.Status = UploadStatus.Failed;

				Logger.Error($"Error while uploading '{mUploadItem.Path}'", e);
			}

			// Runs whatever the outcome, including failure or cancellation; a deletion error is
			// logged and not rethrown.
			if (mUploadItem.DeleteOnCompletion)
			{
				try
				{
					File.Delete(mUploadItem.Path);
				}
				catch (Exception ex)
				{
					Logger.Error($"Can't delete temporary file {mUploadItem.Path}", ex);
				}
			}
		}

		#endregion Public Methods

		#region Private Methods

		private void CancelUpload()
		{
			try
			{
				lock (mSyncRoot)
				{
					mCancelled = true;
					// During a running transfer the status stays InProgress here.
					// UploadFileCompleted later reports the cancel, and UploadFile or the next
					// file's start then sets Cancelled.
					if (mUploadItem.Status == UploadStatus.InProgress)
					{
						if (mWebClient != null)
						{
							mWebClient.CancelAsync();
						}

						mAbortSignal.SignalCancel();
					}
					else
					{
						mUploadItem.Status = UploadStatus.Cancelled;
					}
				}
			}
			catch (Exception)
			{
				Logger.ErrorFormat("CancelUpload()");
			}
		}

		private void UploadFolder(string localFolder, BoxnetFolder parentFolder, BoxnetFolder folder)
		{
			Logger.DebugFormat("Entering UploadDirectory() '{0}'", localFolder);
			try
			{
				// Null for subfolders reached by recursion; only the top level arrives already
				// created by Upload.
				if (folder == null)
				{
					Logger.DebugFormat("UploadDirectory() create new folder for '{0}'", localFolder);
					folder = mCrawler.CreateFolder(parentFolder, Path.GetFileName(localFolder));
					folder.Parent = parentFolder;
				}

				string[] files = Directory.GetFiles(localFolder);
				foreach (string file in files)
				{
					// Checked only between files; a cancel during a file is reflected through
					// UploadFile setting the status.
					if (mUploadItem.Status == UploadStatus.Cancelled)
					{
						break;
					}

					try
					{
						Logger.DebugFormat("UploadDirectory() uploading '{0}'", file);
						UploadFile(file, Path.GetFileName(file), folder.Id, $"{folder.GetFullPath()}/");
						// Added only after a file succeeds, so bytes of failed files never count
						// and PercentDone can finish below 100.
						mSizeUploaded += GetSize(file);
					}
					catch (Exception ex)
					{
						// A failing file is recorded and the loop goes on to the next file.
						mUploadItem.Errors.Add(new ErrorInfo
						{
							ItemName = file,
							Error = ex
						});
					}
				}

				string[] subFolders = Directory.GetDirectories(localFolder);
				foreach (string subFolder in subFolders)
				{
					if (mUploadItem.Status == UploadStatus.Cancelled)
					{
						break;
					}

					UploadFolder(subFolder, folder, null);
				}
			}
			catch (Exception ex)
			{
				// Errors while creating this folder or listing its contents land here and abandon
				// the rest of this folder, but not its sibling folders.
				mUploadItem.Errors.Add(new ErrorInfo
				{
					ItemName = folder?.Name ?? Path.GetFileName(localFolder),
					Error = ex
				});
			}
		}

		private Teldera.Entities.Item UploadFile(string localPath, string name, long folderId, string destinationPath)
		{
			var uploadUri =
				new Uri(
					string.Format(
						$"{BoxnetApi.UploadUrlFormat}?action=upload&auth_token={mAuthController.AuthToken.Token}&folder_id={folderId}&share={mSharedLink[true]}"));

			var client = new EnhancedWebClient
			{
				QueryString = new NameValueCollection { { "share", HttpUtility.UrlEncode(mSharedLink[true]) } }
			};


			// Example: with 1000 bytes in total, 400 from finished files and 150 sent of this one,
			// the result is 55. A total of 0 reports 100, and Math.Min caps the value at 100.
			client.UploadProgressChanged += (o, e) =>
				mUploadItem.PercentDone = mSizeTotal == 0 ? 100 : Math.Min(100, (int)((mSizeUploaded + e.BytesSent) * 100 / mSizeTotal));

			client.UploadFileCompleted += UploadFileCompleted;

			// The cancel check and the start happen under one lock, so CancelUpload either sees
			// this client and cancels it, or has already set the flag and nothing starts.
			lock (mSyncRoot)
			{
				if (!mCancelled)
				{
					mWebClient = client;
					client.UploadFileAsync(uploadUri, global::Teldera.Utility.Global.PostMethod, localPath, name);
				}
				else
				{
					mUploadItem.Status = UploadStatus.Cancelled;
				}
			}

			Teldera.Entities.Item item = null;
			if (mUploadItem.Status != UploadStatus.Cancelled)
			{
				// Blocks until UploadFileCompleted fires; the event args are read only after this
				// point.
				mFileUploaded.WaitOne();
				if (mUploadFileCompletedEventArgs.Cancelled)
				{
					mUploadItem.Status = UploadStatus.Cancelled;
				}
				else if (mUploadFileCompletedEventArgs.Error != null)
				{
					// With this error the file may still have arrived, so the folder's one-level
					// listing is searched for the same name and that file becomes the result.
					if (mUploadFileCompletedEventArgs.Error.Message == BoxnetExceptionStrings.WrongResponseFormatException)
					{
						var tree =
							BoxnetApi.GetAccountTree(mAuthController.AuthToken.Token, folderId,
								GetAccountTreeOptions.OneLevel);
						foreach (BoxnetFile file in tree.Files)
						{
							if (file.Name == name)
							{
								item = mCrawler.CreateItem(file).Key;
								item.Path = destinationPath;
								mCrawler.AddItem(item);
								break;
							}
						}
					}

					// If no match was found, or the error was of another kind, the transfer's own
					// exception is rethrown.
					if (item == null)
					{
						throw mUploadFileCompletedEventArgs.Error;
					}
				}
				else
				{
					// A null XmlResolver stops the parser from fetching external resources
					// referenced in the reply.
					var doc = new XmlDocument { XmlResolver = null };

					using (Stream responseStream = new MemoryStream(mUploadFileCompletedEventArgs.Result))
					{
						try
						{
							doc.Load(responseStream);
						}
						catch (Exception ex)
						{
							throw new BoxnetFormatException(BoxnetExceptionStrings.XMLCorrupted, ex);
						}
					}

					XmlNode element = doc.DocumentElement;

					string status = Helper.GetXmlStringValue(element);
					// A reply that parses but lacks the success status is turned into an API error
					// carrying that status text.
					if (status != BoxnetApi.UploadInEachResponseSuccessfulStatus)
					{
						throw new BoxnetApiException(status);
					}

					XmlNode files = element.SelectSingleNode("files");
					ThrowIfNull(files, "XML Corrupted: files not found");

					XmlNode onefile = files.SelectSingleNode("file");
					ThrowIfNull(onefile, "XML Corrupted: file not found");

					// Despite its name, this attribute holds the file id, which becomes Item.Id.
					// The size attribute must also be present, although only the id goes into the
					// item.
					XmlAttribute nameAttr = onefile.Attributes["id"];
					ThrowIfNull(nameAttr, "XML Corrupted: file id attribue is not found");

					XmlAttribute sizeAttr = onefile.Attributes["size"];
					ThrowIfNull(sizeAttr, "XML Corrupted: file size attribue is not found");

					item = new Teldera.Entities.Item
					{
						Info = Helper.GetInfo(folderId, onefile.Attributes["public_name"]?.Value),
						Date = DateTime.UtcNow,
						Description = name,
						Id = nameAttr.Value,
						Path = destinationPath,
						Person = Environment.UserName,
						Source = BoxnetApi.NetType
					};
					mCrawler.AddItem(item);
				}
			}

			return item;
		}

		private void ThrowIfNull(object value, string message)
		{
			if (value == null)
			{
				throw new BoxnetFormatException(message);
			}
		}

		/// <summary>
		/// Returns a file's length, or the recursive sum for a folder. Example: a folder with a
		/// 10-byte file and a subfolder holding a 5-byte file gives 15.
		/// </summary>
		private long GetSize(string localFilePath)
		{
			if (FileUtility.IsFolder(localFilePath))
			{
				long size = 0;
				foreach (string file in Directory.GetFiles(localFilePath))
				{
					size += GetSize(file);
				}

				foreach (string folder in Directory.GetDirectories(localFilePath))
				{
					size += GetSize(folder);
				}

				return size;
			}

			return new FileInfo(localFilePath).Length;
		}

		/// <summary>
		/// The args are stored before Set, so the UploadFile call waiting on mFileUploaded reads
		/// this transfer's result.
		/// </summary>
		private void UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
		{
			mUploadFileCompletedEventArgs = e;
			mFileUploaded.Set();
		}

		#endregion Private Methods
	}
}
