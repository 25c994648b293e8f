using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Teldera.Utility;
using Peldetix.Roughneck.Entities;
using Peldetix.Roughneck.WebServices;

namespace Teldera.Plugin.DataSource.Roughneck
{
    /// <summary>
    /// Downloads a Roughneck attachment through the web service.
    /// </summary>
    public class WebServiceDownloadable : BaseDownloadable
    {
        /// <summary>
        /// The factor that turns the downloaded fraction into a percentage.
        /// </summary>
        private readonly int m_ProgressScale = 100;

        /// <summary>
        /// The authentication token.
        /// </summary>
        private readonly string m_AuthenticationToken;

        /// <summary>
        /// The attachment id.
        /// </summary>
        private readonly int m_AttachmentId;

        /// <summary>
        /// The path to save the file.
        /// </summary>
        private readonly string m_FilePath;

        /// <summary>
        /// Thread for performing the download.
        /// </summary>
        private readonly Thread m_Thread;

        /// <summary>
        /// Flag indicating whether this download should cancel or not.
        /// </summary>
        private volatile bool m_Cancel;

        /// <summary>
        /// Flag indicating whether this downloadable was disposed or not.
        /// </summary>
        private volatile bool m_Disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceDownloadable"/> class.
        /// </summary>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <param name="attachmentId">The attachment id.</param>
        /// <param name="filePath">The file path.</param>
        public WebServiceDownloadable(string authenticationToken, int attachmentId, string filePath)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(authenticationToken, "authenticationToken");
            ArgumentValidator.ValidateNotNullAndEmpty(filePath, "filePath");

            this.m_AuthenticationToken = authenticationToken;
            this.m_AttachmentId = attachmentId;
            this.m_FilePath = filePath;
            // The thread is made but not started, so no network work happens until Start is
            // called.
            this.m_Thread = new Thread(Download);
        }

        #region BaseDownloadable members

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public override void Start()
        {
            this.m_Thread.Start();
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public override void Cancel()
        {
            // Only sets a flag; the download stops after the chunk currently being fetched.
            this.m_Cancel = true;
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Set disposed
            this.m_Disposed = true;
        }
        #endregion

        /// <summary>
        /// Performs the download.
        /// </summary>
        private void Download()
        {
            try
            {
                // Variables
                int downloaded = 0;
                int fileSize;

                // Create client factory
                var factory = Helper.CreateChannelFactory<IAttachmentWebService>();
                try
                {
                    // Open initiate service
                    var client = factory.CreateChannel();

                    // Get token
                    var response = client.InitiateAttachmentDownload(this.m_AuthenticationToken, this.m_AttachmentId);

                    // Set file size
                    fileSize = (int)response.FileSize;

                    // Create file stream
                    using (var file = new FileStream(this.m_FilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // Start downloading
                        while (((!this.m_Cancel) && (!this.m_Disposed)) && (downloaded < fileSize))
                        {
                            // Open channel and download the part
                            var buffer = client.DownloadAttachmentContent(response.Token, downloaded, 65536, ((downloaded + 65536) >= fileSize));
                            // The write uses the returned length, since the final chunk can be
                            // shorter than 65536 bytes.
                            file.Write(buffer, 0, buffer.Length);
                            // An empty chunk does not move the offset, so the loop asks for the
                            // same offset again until a cancel or dispose.
                            downloaded += buffer.Length;

                            // Inform progress
                            this.OnDownloadProgressChanged(new DownloadProgressChangedEventArgs() { ProgressPercentage = (int)(((long)downloaded * this.m_ProgressScale) / fileSize) });
                        }
                    }
                }
                finally
                {
                    // Kill client factory
                    Helper.DestroyChannelFactory(factory);
                }

                // Inform completion
                this.OnDownloadCompleted(new DownloadCompletedEventArgs() { Cancelled = (this.m_Cancel || this.m_Disposed || (downloaded < fileSize)) });
            }
            catch (Exception ex)
            {
                // Any failure, including factory creation and file writing, is reported through
                // the completion event instead of escaping the thread.
                this.OnDownloadCompleted(new DownloadCompletedEventArgs() { Error = ex });
            }
        }
    }
}
