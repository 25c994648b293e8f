using System;
using Teldera.Entities;

namespace Teldera.UI.Controllers
{
	/// <summary>
	/// The base class for upload sync file events.
	/// </summary>
	public abstract class UploadSyncFileEventArgs : EventArgs
	{
		#region Data Members

		/// <summary>
		/// Set once in the constructor. It may be null, because the constructor does not check it.
		/// </summary>
		private readonly SyncFile _syncFile;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <code>UploadSyncFileEventArgs</code>.
		/// </summary>
		/// <param name="syncFile">The sync file to be uploaded.</param>
		public UploadSyncFileEventArgs(SyncFile syncFile)
		{
			// The constructor does not check the value, so a null sync file is stored as given.
			_syncFile = syncFile;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The sync file to be uploaded.
		/// </summary>
		public SyncFile SyncFile
		{
			get
			{
				return _syncFile;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Indicates the beginning of an upload.
		/// </summary>
		public abstract void BeginUpload();

		/// <summary>
		/// Indicates the end of an upload.
		/// </summary>
		/// <param name="success"><code>True</code> if the file was uploaded successfully, <code>false</code> otherwise.</param>
		public abstract void EndUpload(bool success);

		/// <summary>
		/// Indicates the end of an upload.
		/// </summary>
		/// <param name="success"><code>True</code> if the file was uploaded successfully, <code>false</code> otherwise.</param>
		/// <param name="newItem">The <code>Item</code> instance returned as a result from the upload, or <code>null</code> if there is none.</param>
		public abstract void EndUpload(bool success, Item newItem);

		/// <summary>
		/// Creates a copy of the file to be uploaded. This allows the removal of the original file.
		/// </summary>
		public abstract string CreateCopy();

		#endregion
	}
}
