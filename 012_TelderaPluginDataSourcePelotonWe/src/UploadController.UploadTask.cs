/*
 * Carries out one upload item when the upload scheduler starts its task, moving the item from
 * Queued through Uploading to Completed or Failed. Failures are logged and stored in the item's
 * error list, not thrown. A temporary source file is deleted afterwards in either case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Teldera.Plugin.Uploader;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public partial class UploadController
	{
		/// <summary>
		/// Runs on the scheduler's thread: writes the item's file into WellView as one attachment
		/// per chosen well, through the WellView IO object (created on the first upload after a
		/// configuration change), and adds each new attachment to the index.
		/// </summary>
		private void OnUploadTaskStart(Object sender, TaskStartEventArgs<UploadItem> e)
		{
			UploadItem uploadItem = e.Parameter;
			// Only queued items are processed; an item in any other status is left untouched.
			if (uploadItem.Status != UploadStatus.Queued)
			{
				return;
			}

			uploadItem.Status = UploadStatus.Uploading;
			try
			{
				ConnectionParameters connectionParameters = m_configController.ConfigurationProperties.ConnectionParameters;
				// The type values reach the IO object as an object array passed by reference; an
				// item with no type sends an empty array.
				object[] typeValues = uploadItem.Type == null ? new object[0] : new List<object>(uploadItem.Type.Values).ToArray();

				// The lock serialises use of the shared IO wrapper, so two uploads never create it
				// twice or call it at the same time.
				lock (m_wellViewIOLock)
				{
					if (m_wellViewIOWrapper.WellViewIO == null && m_wellViewIOWrapper.WellViewIO31 == null)
					{
						CreateWellViewIOObject(WellViewDatabaseUtility.GetWellViewVersion(connectionParameters));
					}

					foreach (string wellId in uploadItem.WellIds)
					{
						// These locals exist because ref arguments need variables. The crawler's
						// record below uses wellId and the item's own fields, not these locals.
						string id = wellId;
						string path = uploadItem.Path;
						string description = uploadItem.Name;
						string fileName = uploadItem.Extension;
						DateTime date = uploadItem.Date;
						string attachmentId;
						if (m_wellViewIOWrapper.WellViewIO31 != null)
						{
							m_wellViewIOWrapper.WellViewIO31.Add(ref id);
							attachmentId = m_wellViewIOWrapper.WellViewIO31.AddAttachment(ref id, ref path, ref description, ref fileName, ref date, ref typeValues);
						}
						else
						{
							m_wellViewIOWrapper.WellViewIO.Add(ref id);
							attachmentId = m_wellViewIOWrapper.WellViewIO.AddAttachment(ref id, ref path, ref description, ref fileName, ref date, ref typeValues);
						}

						// One timestamp serves as both the creation and the modification time of
						// the new attachment.
						DateTime now = DateTime.Now;
						m_crawler.AddAttachment(new Attachment
						{
							ID = attachmentId,
							WellID = wellId,
							Description = uploadItem.Name,
							Extension = uploadItem.Extension,
							DateTime = uploadItem.Date,
							TypeValues = typeValues,
							SysCreateDateTime = now,
							SysModDateTime = now,
							CreateUser = connectionParameters.Username,
							ModUser = connectionParameters.Username
						});
					}
				}

				// Reached only when every well succeeded. A failure partway through leaves the
				// earlier attachments written but marks the item Failed.
				uploadItem.PercentDone = BaseUploadItem.MAX_PERCENT_DONE;
				uploadItem.Status = UploadStatus.Completed;
			}
			catch (Exception ex)
			{
				m_log.Error("Upload to WellView failed: " + uploadItem.Path, ex);
				uploadItem.Errors.Add(new ErrorInfo { ItemName = uploadItem.Name, Error = ex });
				uploadItem.Status = UploadStatus.Failed;
			}

			// Runs after success and failure alike; an error while deleting is only logged.
			if (uploadItem.DeleteOnCompletion)
			{
				try
				{
					File.Delete(uploadItem.Path);
				}
				catch (Exception ex)
				{
					m_log.Error("Can't delete temporary file " + uploadItem.Path, ex);
				}
			}
		}
	}
}
