/*
 * Wraps a WebClient so that one URL is downloaded asynchronously to one file path behind the
 * IDownloadable interface. The constructor checks its arguments and subscribes once to the
 * client's progress and completion events. It raises them again with this object as sender,
 * passing on only the percentage, the cancel flag and the error. Start begins the download and
 * Cancel asks the client to stop, after which the completion event reports Cancelled. Dispose
 * disposes the client, including one the caller passed in.
 */
namespace Teldera.Utility {
    using System;
    using System.Net;

    /// <summary>
    ///     Downloads one URL to a local file with a WebClient (a new one, or one carrying the
    ///     caller's credentials), reporting progress and completion.
    /// </summary>
    public class WebClientDownloadable : IDownloadable {
        private readonly string m_Url;
        private readonly string m_FilePath;
        private readonly WebClient m_Client;

        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public WebClientDownloadable(string url, string filePath) : this(url, filePath, new WebClient()) { }

        public WebClientDownloadable(string url, string filePath, WebClient client) {
            ArgumentValidator.ValidateNotNullAndEmpty(url, "url");
            ArgumentValidator.ValidateNotNullAndEmpty(filePath, "filePath");
            ArgumentValidator.ValidateNotNull(client, "client");
            m_Url = url;
            m_FilePath = filePath;
            m_Client = client;
            m_Client.DownloadProgressChanged += (sender, e) => {
                var handler = DownloadProgressChanged;
                if (handler != null) handler(this, new DownloadProgressChangedEventArgs { ProgressPercentage = e.ProgressPercentage });
            };
            m_Client.DownloadFileCompleted += (sender, e) => {
                var handler = DownloadCompleted;
                if (handler != null) handler(this, new DownloadCompletedEventArgs { Cancelled = e.Cancelled, Error = e.Error });
            };
        }

        public string FilePath {
            get { return m_FilePath; }
        }

        public void Start() {
            // A malformed URL throws here, from the Uri constructor, and not when this object is
            // built, since the constructor only checks that the URL is non-empty.
            m_Client.DownloadFileAsync(new Uri(m_Url), m_FilePath);
        }

        public void Cancel() {
            m_Client.CancelAsync();
        }

        public void Dispose() {
            m_Client.Dispose();
        }
    }
}
