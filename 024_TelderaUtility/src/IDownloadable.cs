namespace Teldera.Utility {

    #region Using

    using System;
    using System.Diagnostics.CodeAnalysis;

    #endregion

    /// <summary>
    ///     Object that can signal its download progress.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1063:ImplementIDisposableCorrectly")]
    public interface IDownloadable : IDisposable {

        /// <summary>
        ///     Occurs when downloading operation is terminated and provides the information
        ///     about the operation.
        /// </summary>
        event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        /// <summary>
        ///     Occurs when the downloaded proportion of the object changes provides the information
        ///     about the downloaded size and the remaining size.
        /// </summary>
        event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        /// <summary>
        ///     Starts downloading process.
        /// </summary>
        void Start();

        /// <summary>
        ///     Cancels downloading process.
        /// </summary>
        void Cancel();
    }
}
