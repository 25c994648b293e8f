using System;
using System.IO;
using System.ServiceModel;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.Plugin.Uploader;
using Peldetix.Roughneck.Entities;
using Peldetix.Roughneck.WebServices;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// Runs the upload process to upload one file to Roughneck.
    /// </summary>
    public class Uploader
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Roughneck.Uploader.Uploader));

        /// <summary>
        /// The crawler passed on the constructor.
        /// </summary>
        private readonly Crawler m_Crawler;

        /// <summary>
        /// The upload item passed on the constructor.
        /// </summary>
        private readonly UploadItem m_UploadItem;

        /// <summary>
        /// The configuration controller passed on the constructor.
        /// </summary>
        private readonly ConfigurationController m_ConfigurationController;

        /// <summary>
        /// An object used for synchronization.
        /// </summary>
        private readonly object m_Sync = new object();

        /// <summary>
        /// The file being uploaded to Roughneck.
        /// </summary>
        private FileStream m_File;

        /// <summary>
        /// The channel factory used to upload the file.
        /// </summary>
        private ChannelFactory<IAttachmentWebService> m_ChannelFactory;

        /// <summary>
        /// The item created by the upload process.
        /// </summary>
        private Item m_NewFileItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="Uploader"/> class.
        /// </summary>
        /// <param name="crawler">The crawler.</param>
        /// <param name="configurationController">The configuration.</param>
        /// <param name="uploadItem">The upload item.</param>
        public Uploader(Crawler crawler, ConfigurationController configurationController, UploadItem uploadItem)
        {
            // The constructor rejects null arguments before subscribing, so a failed construction
            // never leaves a handler attached to the upload item.
            Teldera.Utility.ArgumentValidator.ValidateNotNull(crawler, "crawler");
            Teldera.Utility.ArgumentValidator.ValidateNotNull(configurationController, "configurationController");
            Teldera.Utility.ArgumentValidator.ValidateNotNull(uploadItem, "uploadItem");

            m_Crawler = crawler;
            m_ConfigurationController = configurationController;
            m_UploadItem = uploadItem;
            // Cancellation can arrive from another thread at any time after this point, so every
            // later step rechecks the status under m_Sync.
            uploadItem.UserCancelled += OnUploadItemUserCancelled;
        }

        /// <summary>
        /// Gets the file item created by the upload process.
        /// </summary>
        /// <value>The file item.</value>
        public Item NewFileItem
        {
            get
            {
                return m_NewFileItem;
            }
        }

        /// <summary>
        /// Uploads the item to Roughneck.
        /// </summary>
        public void Upload()
        {
            // Only a pending item is uploaded; calling Upload again after the status has moved on
            // does nothing.
            if (m_UploadItem.Status == UploadStatus.Pending)
            {
                // Set status
                m_UploadItem.Status = UploadStatus.InProgress;
                bool success = UploadItem();
                // A cancelled status set by the handler is kept as is and never overwritten with
                // Failed or Completed.
                if (m_UploadItem.Status != UploadStatus.Cancelled)
                {
                    if (!success)
                    {
                        m_UploadItem.Status = UploadStatus.Failed;
                    }
                    else
                    {
                        m_UploadItem.Status = m_UploadItem.HasErrors ? UploadStatus.CompletedWithErrors : UploadStatus.Completed;
                    }
                }

                // Delete file
                if (m_UploadItem.DeleteOnCompletion)
                {
                    // The file is deleted whatever the outcome, including failure and
                    // cancellation; a delete error is only logged so it cannot change the final
                    // status.
                    try
                    {
                        File.Delete(m_UploadItem.Path);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("Could not delete the file {0} after it was uploaded.", m_UploadItem.Path), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the file to Roughneck and indexes it.
        /// </summary>
        /// <returns><see langword="true"/> if the Uploader finished succesfully, <see langword="false"/> otherwise.</returns>
        private bool UploadItem()
        {
            bool success = false;

            // Open file
            lock (m_Sync)
            {
                // The status check and the file opening share the lock with the cancel handler, so
                // a cancel either happens before the file is opened or finds m_File set and closes
                // it.
                if (m_UploadItem.Status != UploadStatus.Cancelled)
                {
                    try
                    {
                        m_File = new FileStream(m_UploadItem.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        // An empty file is treated as an error, so no upload is started with zero
                        // content chunks.
                        if (m_File.Length <= 0)
                        {
                            m_File.Close();
                            m_File = null;
                            throw new IOException("The file is suspiciously small (it length is negative or zero)");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error while opening the file to be uploaded", ex);

                        m_UploadItem.Errors.Add(new ErrorInfo { ItemName = m_UploadItem.Name, Error = ex, });
                    }
                }
            }

            // m_File stays null when opening failed or the item was cancelled first; in both cases
            // no service call is made and false is returned.
            if (m_File != null)
            {
                Attachment attachment = null;
                try
                {
                    // Authenticate and create channel factory
                    string authenticationToken = m_ConfigurationController.GetAuthenticationTokenByAccount(m_UploadItem.RelatedAccount);
                    m_ChannelFactory = Helper.CreateChannelFactory<IAttachmentWebService>();
                    IAttachmentWebService client = m_ChannelFactory.CreateChannel();

                    // Get upload parameters
                    string uploadId;
                    // With a related file item the existing attachment is overwritten; otherwise a
                    // new attachment is created under the parent with the description and original
                    // name.
                    if (m_UploadItem.RelatedFileItem != null)
                    {
                        uploadId = client.InitiateAttachmentUploadAndOverwrite(authenticationToken, Helper.ParseRoughneckItemId(m_UploadItem.RelatedFileItem));
                    }
                    else
                    {
                        uploadId = client.InitiateAttachmentUpload(authenticationToken, new AttachmentUploadParams { ParentType = m_UploadItem.ParentType, ParentId = m_UploadItem.ParentId, Description = m_UploadItem.Description, OriginalName = this.m_UploadItem.Name });
                    }

                    // Upload file
                    byte[] buffer = new byte[65536];
                    int done = 0;
                    // The last chunk is flagged when the running total reaches the length. For a
                    // 150000 byte file the chunks are 65536, 65536 and 18928 bytes, and only the
                    // third is sent as final.
                    while (done < m_File.Length)
                    {
                        int readed = m_File.Read(buffer, 0, buffer.Length);
                        byte[] actualBuffer = buffer;
                        // A short read is copied to an exact sized array so the service never
                        // receives stale bytes left in the buffer from the previous chunk.
                        if (readed < buffer.Length)
                        {
                            actualBuffer = new byte[readed];
                            Array.Copy(buffer, actualBuffer, actualBuffer.Length);
                        }

                        done += readed;
                        attachment = client.UploadAttachmentContent(uploadId, actualBuffer, done >= m_File.Length);

                        // Set progress
                        m_UploadItem.PercentDone = (int)((long)done * 100 / m_File.Length);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error while opening the file to be uploaded", ex);

                    m_UploadItem.Errors.Add(new ErrorInfo { ItemName = m_UploadItem.Name, Error = ex, });
                }
                finally
                {
                    // CleanUp runs after success, failure or cancellation; the factory is aborted
                    // only on a user cancel.
                    CleanUp(false);
                }

                // Process result if not cancelled
                if (m_UploadItem.Status != UploadStatus.Cancelled)
                {
                    // Success?
                    success = (m_UploadItem.Errors.Count <= 0 && attachment != null);
                    if (success)
                    {
                        m_NewFileItem = new Item { Date = attachment.Created, Id = Helper.BuildIdFieldValue(m_UploadItem.RelatedAccount, attachment.Id), Description = attachment.OriginalName, Path = Helper.BuildPathFieldValue(attachment.ParentType, attachment.ParentId), Source = Crawler.CRAWL_SOURCE, Person = string.Empty, Info = attachment.Size.ToString() };
                        // The new item is indexed so the uploaded file can be found by search
                        // without waiting for a crawl.
                        m_Crawler.AddOrUpdateItem(NewFileItem);
                        Log.DebugFormat("Indexed new file item: {0}", m_NewFileItem);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Process the UploadItem.UserCancelled event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnUploadItemUserCancelled(object sender, EventArgs e)
        {
            // The same lock as in UploadItem keeps cancel from racing with the file being opened.
            lock (m_Sync)
            {
                m_UploadItem.Status = UploadStatus.Cancelled;
                CleanUp(true);
            }
        }

        /// <summary>
        /// Releases all resources (close service, abort service, close file stream).
        /// </summary>
        /// <param name="abort">if set to <see langword="true"/> [abort].</param>
        private void CleanUp(bool abort)
        {
            // Closing or destroying after a close or abort may throw; errors are swallowed so
            // cleanup cannot mask the upload result or fail the cancel.
            if (m_File != null)
            {
                try
                {
                    m_File.Close();
                }
                catch
                {
                }
            }

            if (m_ChannelFactory != null)
            {
                try
                {
                    // Abort drops the channel at once, which also interrupts an upload call
                    // blocked on another thread.
                    if (abort)
                    {
                        m_ChannelFactory.Abort();
                    }

                    Helper.DestroyChannelFactory(m_ChannelFactory);
                }
                catch
                {
                }
            }
        }
    }
}
