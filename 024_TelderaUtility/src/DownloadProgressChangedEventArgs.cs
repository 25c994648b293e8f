namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     Data of <see cref="IDownloadable.DownloadProgressChanged"/>.
    /// </summary>
    public class DownloadProgressChangedEventArgs : EventArgs {

        public int ProgressPercentage { get; set; }
    }
}
