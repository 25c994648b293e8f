namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     Data of <see cref="IDownloadable.DownloadCompleted"/>: whether the download was cancelled, or the error that ended it.
    /// </summary>
    public class DownloadCompletedEventArgs : EventArgs {

        public bool Cancelled { get; set; }

        public Exception Error { get; set; }
    }
}
