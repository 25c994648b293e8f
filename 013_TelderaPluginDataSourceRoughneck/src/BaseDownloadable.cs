/*
 * Base for downloads: subclasses implement Start and Cancel and call the protected raisers to
 * notify subscribers.
 */
using System;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Raises the download events for the subclasses that do the transfer.
	/// </summary>
	public abstract class BaseDownloadable : IDownloadable
	{
		public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

		public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

		public abstract void Start();

		public abstract void Cancel();

		/// <summary>
		/// There is nothing to release here; subclasses override this as they need.
		/// </summary>
		public virtual void Dispose()
		{
		}

		protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
			// The delegate is copied first, so a handler removed by another thread between the
			// null check and the call cannot cause a null invocation.
			EventHandler<DownloadProgressChangedEventArgs> handler = DownloadProgressChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnDownloadCompleted(DownloadCompletedEventArgs e)
		{
			EventHandler<DownloadCompletedEventArgs> handler = DownloadCompleted;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
