/*
 * Holds the synchronization state of one file item: its local path, status, download time,
 * read-only flag, a base snapshot and a list of further snapshots. SyncFileSnapshot captures a
 * modified time and a size and compares by value. Two snapshots of an unchanged file are therefore
 * equal.
 */
using System;
using System.Collections.Generic;
using Teldera.Utility;

namespace Teldera.Entities
{
	public enum SyncFileStatus
	{
		None,
		Downloading,
		Uploading,
		Synchronized,
		Dirty
	}

	public class SyncFile
	{
		/// <summary>
		/// Assigns through the FileItem setter, so the constructor and later assignments share one
		/// null check.
		/// </summary>
		public SyncFile(Item fileItem)
		{
			ArgumentValidator.ValidateNotNull(fileItem, "fileItem");

			FileItem = fileItem;
		}

		public Item FileItem
		{
			get { return this.fileItem; }
			set
			{
				ArgumentValidator.ValidateNotNull(value, "value");
				this.fileItem = value;
			}
		}

		public string LocalFilePath
		{
			get { return this.localFilePath; }
			set	{ this.localFilePath = value; }
		}

		public SyncFileSnapshot BaseSnapshot
		{
			get { return baseSnapshot; }
			set { baseSnapshot = value; }
		}

		/// <summary>
		/// Getter only: the list instance never changes, but callers add and remove snapshots on it
		/// directly.
		/// </summary>
		public IList<SyncFileSnapshot> Snapshots
		{
			get { return this.snapshots; }
		}

		/// <summary>
		/// Starts as None, the enum's zero value, until something sets it.
		/// </summary>
		public SyncFileStatus Status
		{
			get { return this.status; }
			set	{ this.status = value; }
		}
		
		public DateTime DownloadTime
		{
			get { return this.downloadTime; }
			set { this.downloadTime = value; }
		}
		
		public bool IsReadonly
		{
			get { return this.isReadOnly; }
			set { this.isReadOnly = value; }
		}

		private Item fileItem;
		private SyncFileStatus status;
		private string localFilePath;
		private SyncFileSnapshot baseSnapshot;
		private readonly IList<SyncFileSnapshot> snapshots = new List<SyncFileSnapshot>();
		private DateTime downloadTime;
		private bool isReadOnly;
	}
	
	public class SyncFileSnapshot
	{
		private readonly DateTime modifiedDate;
		private readonly long size;
		
		public SyncFileSnapshot(DateTime modifiedDate, long size)
		{
			this.modifiedDate = modifiedDate;
			this.size = size;
		}
		
		public DateTime ModifiedDate { get { return this.modifiedDate; } }
		public long Size { get { return this.size; } }
		
		public override bool Equals(object obj)
		{
			SyncFileSnapshot otherSnapshot = obj as SyncFileSnapshot;
			
			if (otherSnapshot != null)
			{
				return this.modifiedDate.Equals(otherSnapshot.modifiedDate) && this.size.Equals(otherSnapshot.size);
			}
			
			return false;
		}
		
		public override int GetHashCode()
		{
			// XOR of both hashes keeps equal snapshots hashing alike, matching Equals.
			return this.modifiedDate.GetHashCode() ^ this.size.GetHashCode();
		}
	}
}
