/*
 * Uploads one UploadItem, which is either a single file or a whole local folder tree, to a
 * SharePoint document library. Upload chooses the path. UploadFolder creates each folder through
 * the crawler and recurses. UploadFile starts an asynchronous web upload and blocks on an
 * AutoResetEvent until the completion handler stores the result in curE. It then sets column
 * values, checks the file in and registers the file with the crawler. Progress spans all files,
 * using filesUploaded and the byte counters. The item's UserCancelled event sets a flag under
 * lockObj and cancels the active web client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teldera.Utility;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using System.Web;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint.Properties;
using Teldera.DataStore;
using log4net;
using Teldera.Search;
using System.Net;
using System.Threading;
using Teldera.Plugin.Uploader;

namespace Teldera.Plugin.DataSource.SharePoint {
	public class Uploader {
		private static readonly ILog log = LogManager.GetLogger(typeof(Uploader));
		private readonly DataStoreManager dataStoreManager;
		private readonly Crawler crawler;
		/// <summary>
		/// Matches stored items whose source is email; UploadFile uses it to find an existing email
		/// item at the new file's path.
		/// </summary>
		private readonly static ISearchQuery emailSearchQuery = new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, ItemInfos.EMAIL);

		private readonly UploadItem uploadItem;
		private readonly object lockObj = new object();
		private readonly AutoResetEvent autoResetEvent = new AutoResetEvent(false);
		/// <summary>
		/// Maps each local file path to its byte count. For folders this is pre-filled from file
		/// sizes, and the progress handler later replaces it with the request's TotalBytesToSend.
		/// </summary>
		private readonly IDictionary<string, long> filesUploaded = new Dictionary<string, long>();
		private readonly string siteFolderPath;
		private readonly string rootFolderId;
		private EnhancedWebClient curWebClient;
		private string curFile;
		/// <summary>
		/// Sum of all file sizes to send, adjusted whenever a file's actual request size differs
		/// from its recorded size.
		/// </summary>
		private long totalBytesToUpload = 0;
		/// <summary>
		/// Bytes of files already finished; the current file's BytesSent is added on top for the
		/// percentage.
		/// </summary>
		private long bytesUploaded = 0;
		private bool userCancelled;
		UploadFileCompletedEventArgs curE;

		public Uploader(DataStoreManager dataStoreManager, Crawler crawler, UploadItem uploadItem) {
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
			ArgumentValidator.ValidateNotNull(crawler, "crawler");
			ArgumentValidator.ValidateNotNull(uploadItem, "uploadItem");
			this.dataStoreManager = dataStoreManager;
			this.crawler = crawler;
			this.uploadItem = uploadItem;
			uploadItem.UserCancelled += delegate(object sender, EventArgs e) {
				lock (lockObj) {
					this.userCancelled = true;
					// Cancel the current upload, if one is in progress
					if (curWebClient != null) {
						curWebClient.CancelAsync();
					}
					else {
						uploadItem.Status = UploadStatus.Cancelled;
					}
				}
			};
			// Both values are resolved once here and reused for every column-value and check-in
			// call.
			this.rootFolderId = uploadItem.DestinationFolder.GetDocumentLibrary().Id;
			this.siteFolderPath = uploadItem.DestinationFolder.GetSite().Path;
		}

		public void Upload() {
			// Only an item in Ready status is processed; any other status makes this a no-op.
			if (this.uploadItem.Status == UploadStatus.Ready) {
				// Update UI to say it is uploading
				this.uploadItem.Status = UploadStatus.Uploading;
				// Remove the URL prefix
				string path = uploadItem.DestinationFolder.Path.Substring(uploadItem.DestinationFolder.RootSiteUrl.Length + 1);

				bool success;
				if (FileUtility.IsFolder(this.uploadItem.Path)) {
					this.CalculateTotalUploadSize(this.uploadItem.Path);
					success = this.UploadFolder(path, this.uploadItem.Path);
				}
				else {
					// A single file starts with 0 recorded bytes and a total of 0; the first
					// progress event supplies the real size.
					this.filesUploaded.Add(uploadItem.Path, 0);
					success = this.UploadFile(path, uploadItem.Path, uploadItem.Name);
				}

				// Ignore cancelled uploads
				if (this.uploadItem.Status != UploadStatus.Cancelled) {
					// When not cancelled, a false result means Failure; otherwise recorded errors
					// turn Success into SuccessWithErrors.
					if (!success) {
						this.uploadItem.Status = UploadStatus.Failure;
					}
					else {
						this.uploadItem.Status = uploadItem.HasErrors ? UploadStatus.SuccessWithErrors : UploadStatus.Success;
					}
				}

				if (this.uploadItem.Status == UploadStatus.Success || this.uploadItem.Status == UploadStatus.SuccessWithErrors) {
					this.uploadItem.StatusLink = HttpUtility.UrlPathEncode(this.uploadItem.DestinationFolder.Path + "/" + this.uploadItem.Name);
				}

				// Delete the source file if requested
				if (this.uploadItem.DeleteOnCompletion) {
					try {
						// This runs whatever the final status is, and a failed delete is only
						// logged.
						File.Delete(uploadItem.Path);
					}
					catch (Exception exc) {
						log.Error(string.Format("Could not delete {0} after upload.", uploadItem.Path), exc);
					}
				}
			}
		}

		private bool UploadFile(string path, string localPath, string filename) {
			bool success = false;

			Exception exception = null;
			string newFileUrl;

			// Add an event handler to update the UI as file is being uploaded
			lock (this.lockObj) {
				// A new client with fresh handlers is created for each file, but only while the
				// user has not cancelled.
				if (!this.userCancelled) {
					this.curWebClient = uploadItem.SiteConfiguration.CreateWebClient();
					this.curWebClient.UploadProgressChanged += delegate(object sender, UploadProgressChangedEventArgs e) {
						// Example: a 500 byte single file is recorded as 0. The first event
						// reports TotalBytesToSend 500, so the total grows by 500 and the entry
						// becomes 500. With 250 bytes sent, (0 + 250) * 100 / 500 = 50 percent.
						if (this.filesUploaded[this.curFile] != e.TotalBytesToSend) {
							this.totalBytesToUpload += e.TotalBytesToSend - this.filesUploaded[this.curFile];
							this.filesUploaded[this.curFile] = e.TotalBytesToSend;
						}
						uploadItem.PercentDone = (int)(((this.bytesUploaded + e.BytesSent) * 100) / this.totalBytesToUpload);
					};
					this.curWebClient.UploadFileCompleted += delegate(object sender, UploadFileCompletedEventArgs e) {
						this.curE = e;
						this.autoResetEvent.Set();
					};
				}
			}

			if (this.curWebClient != null) {
				this.curFile = localPath;
				SharePointApi.UploadFileAsync(uploadItem.DestinationFolder.RootSiteUrl, path, localPath, filename, this.curWebClient);
				// Blocks until the completion handler sets the event; curE then holds that file's
				// outcome.
				this.autoResetEvent.WaitOne();

				// The file's final byte count is added even after a cancel or error, so the next
				// file's percentage starts after it.
				this.bytesUploaded += this.filesUploaded[this.curFile];

				if (this.curE.Cancelled) {
					uploadItem.Status = UploadStatus.Cancelled;
				}
				else if (this.curE.Error != null) {
					exception = this.curE.Error;
					// The WebException's inner exception is recorded as the item error, while the
					// log keeps the original exception.
					if ((exception is WebException) && (exception.InnerException != null)) {
						exception = exception.InnerException;
					}

					this.uploadItem.Errors.Add(new ErrorInfo {
						ItemName = uploadItem.Name,
						Error = exception
					});

					// Log the exception
					log.Error("The file contents could not be uploaded.", this.curE.Error);
				}
				else {
					success = true;

					// Rebuilds the absolute folder URL from the root-site prefix plus the relative
					// path, which for folder uploads includes the created subfolders.
					newFileUrl = uploadItem.DestinationFolder.Path.Substring(0, this.uploadItem.DestinationFolder.RootSiteUrl.Length) + "/" + path;
					if (uploadItem.ColumnValues.Count > 0) {
						// A false result from SetColumnValues adds an error, but the upload still
						// counts as a success.
						if (!SharePointApi.SetColumnValues(siteFolderPath, siteFolderPath.GetWebServiceCredentials(uploadItem.SiteConfiguration), this.rootFolderId, newFileUrl + "/" + filename, null, this.uploadItem.ColumnValues)) {
							this.uploadItem.Errors.Add(new ErrorInfo {
								ItemName = uploadItem.Name,
								Message = "Could not set column values"
							});
						}
					}
					
					try {
						// Any exception from the check-in is ignored, so it neither fails the
						// upload nor adds an error.
						SharePointApi.CheckInFile(siteFolderPath, siteFolderPath.GetWebServiceCredentials(uploadItem.SiteConfiguration), newFileUrl + "/" + filename, string.Empty, CheckInType.MajorCheckIn);
					}
					catch {
					}

					string id = newFileUrl + "/" + filename;
					IList<Item> items = this.dataStoreManager.Item.GetItems(new CompositeSearchQuery(CompositionType.And, 
						emailSearchQuery, 
						new SimpleSearchQuery(ItemProperty.Path, ComparisonType.Equal, id, true)));
					// If an email item already exists at this path, its Id is used instead of the
					// URL.
					if (items.Count > 0) {
						id = items[0].Id;
					}

					Item newFileInfo = new Item {
						Date = DateTime.Now,
						Id = id,
						Description = filename,
						Path = newFileUrl,
						Source = Crawler.ITEM_SOURCE,
						Person = string.Empty,
						Info = uploadItem.DestinationFolder.RootSiteUrl
					};

					this.crawler.AddFile(newFileInfo);

					log.DebugFormat("Uploaded info {0}", newFileInfo);
				}
			}
			else if (uploadItem.Status == UploadStatus.Uploading) {
				uploadItem.Status = UploadStatus.Cancelled;
			}

			return success;
		}

		private bool UploadFolder(string path, string localPath) {
			bool success = false;
			if (!this.userCancelled) {
				// The local folder name is cleaned with GetValidName before it is used as the
				// SharePoint folder name.
				string destinationFolderName = UploadItem.GetValidName(Path.GetFileName(localPath));

				// Try to create the folder
				int newErrors;
				if (this.crawler.CreateFolder(uploadItem.DestinationFolder.RootSiteUrl, uploadItem.DestinationFolder.RootSiteUrl + "/" + path, destinationFolderName)) {
					success = true;
					// Upload all files in this folder
					foreach (string f in Directory.GetFiles(localPath)) {
						// Abort if the user canceled
						if (this.userCancelled) {
							if (uploadItem.Status == UploadStatus.Uploading) {
								uploadItem.Status = UploadStatus.Cancelled;
							}
							break;
						}
						else {
							// UploadFile records errors under the item's name. A new error is
							// renamed to the full local file path, so it shows which file in the
							// tree failed.
							newErrors = this.uploadItem.Errors.Count;
							this.UploadFile(path + "/" + destinationFolderName, f, UploadItem.GetValidName(Path.GetFileName(f)));
							if (this.uploadItem.Errors.Count > newErrors) {
								this.uploadItem.Errors[this.uploadItem.Errors.Count - 1].ItemName = f;
							}
						}
					}

					// Iterate through all sub folders of this folder
					foreach (string subFolder in Directory.GetDirectories(localPath)) {
						// Abort if the user canceled
						if (this.userCancelled) {
							if (this.uploadItem.Status == UploadStatus.Uploading) {
								this.uploadItem.Status = UploadStatus.Cancelled;
							}
							break;
						}
						else {
							// Recursively upload the folder along with any sub folders
							success |= this.UploadFolder(path + "/" + destinationFolderName, subFolder);
						}
					}
				}
				else {
					this.uploadItem.Errors.Add(new ErrorInfo {
						ItemName = destinationFolderName,
						Message = "Could not create folder"
					});
				}
			}
			return success;
		}

		/// <summary>
		/// Walks the whole tree before the upload, recording each file's size and adding it to the
		/// total.
		/// </summary>
		private void CalculateTotalUploadSize(string localPath) {
			foreach (string f in Directory.GetFiles(localPath)) {
				this.filesUploaded.Add(f, new FileInfo(f).Length);
				this.totalBytesToUpload += this.filesUploaded[f];
			}

			foreach (string subFolder in Directory.GetDirectories(localPath)) {
				CalculateTotalUploadSize(subFolder);
			}
		}
	}
}
