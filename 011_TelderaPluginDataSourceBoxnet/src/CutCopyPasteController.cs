using System;
using System.Collections.Generic;
using System.Drawing;
using Teldera.Entities;
using Teldera.Utility;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
	/// <summary>
	/// Provides operations for Cut,Copy and Paste operations.
	/// </summary>
	public class CutCopyPasteController
	{
		/// <summary>
		/// Type of Cut-Copy operation type.
		/// </summary>
		private CutCopyType type;

		/// <summary>
		/// Folders used for cut-copy operation.
		/// </summary>
		private IList<BoxnetFolder> folders = new List<BoxnetFolder>();

		/// <summary>
		/// Files used for cut-copy operation.
		/// </summary>
		private IList<Item> files = new List<Item>();

		/// <summary>
		/// Delegate handler when a Cut/Copy/Paste operation has changed.
		/// </summary>
		private EventHandler updated;

		/// <summary>
		/// Triggered after any cut/copy/paste operation occurs.
		/// </summary>
		public event EventHandler Updated
		{
			add
			{
				EventHandler newHandler;
				// Lock-free add: retry until the field still holds the delegate the new
				// combination was built from, so concurrent subscribers are not lost.
				EventHandler oldHandler = this.updated;
				do
				{
					newHandler = oldHandler;
					EventHandler combinedHandler = (EventHandler) Delegate.Combine(newHandler, value);
					oldHandler = System.Threading.Interlocked.CompareExchange(ref this.updated, combinedHandler, newHandler);
				}
				while (oldHandler != newHandler);
			}
			remove
			{
				EventHandler newHandler;
				// Same compare-and-swap loop as add, removing the handler instead.
				EventHandler oldHandler = this.updated;
				do
				{
					newHandler = oldHandler;
					EventHandler removedHandler = (EventHandler) Delegate.Remove(newHandler, value);
					oldHandler = System.Threading.Interlocked.CompareExchange(ref this.updated, removedHandler, newHandler);
				}
				while (oldHandler != newHandler);
			}
		}

		/// <summary>
		/// Operation type for Cut-Copy operations.
		/// </summary>
		public CutCopyType OperationType
		{
			get
			{
				return this.type;
			}
		}

		/// <summary>
		/// Folders used for cut-copy operation.
		/// </summary>
		public IList<BoxnetFolder> Folders
		{
			get
			{
				// Callers get a copy taken under the lock, so later Set calls or their own edits
				// do not change each other's list.
				lock (this)
				{
					return new List<BoxnetFolder>(this.folders);
				}
			}
		}

		/// <summary>
		/// Files used for cut-copy operation.
		/// </summary>
		public IList<Item> Files
		{
			get
			{
				lock (this)
				{
					return new List<Item>(this.files);
				}
			}
		}

		/// <summary>
		/// Place Folders to Cut operation.
		/// </summary>
		/// <param name="folders">List of Folders to be cut.</param>
		public void SetCutFolders(IList<BoxnetFolder> folders)
		{
			ArgumentValidator.ValidateList(folders, "folders");

			lock (this)
			{
				this.type = CutCopyType.Cut;
				// The caller's list is stored as is, not copied, so changes the caller makes
				// afterwards show up in later snapshots.
				this.folders = folders;
				// Folders and files are exclusive: setting one kind always clears the other.
				this.files = new List<Item>();
			}

			// Raised outside the lock so handlers can read Folders or Files without blocking
			// against this method.
			OnUpdated();
		}

		/// <summary>
		/// Place Folders to copy operation.
		/// </summary>
		/// <param name="folders">List of Folders to be copied.</param>
		public void SetCopyFolders(IList<BoxnetFolder> folders)
		{
			ArgumentValidator.ValidateList(folders, "folders");

			lock (this)
			{
				this.type = CutCopyType.Copy;
				this.folders = folders;
				this.files = new List<Item>();
			}

			OnUpdated();
		}
		
		/// <summary>
		/// Place files to Cut operation.
		/// </summary>
		/// <param name="files">List of files to be cut.</param>
		public void SetCutFiles(IList<Item> files)
		{
			ArgumentValidator.ValidateList(files, "files");

			lock (this)
			{
				this.type = CutCopyType.Cut;
				this.folders = new List<BoxnetFolder>();
				this.files = files;
			}

			OnUpdated();
		}

		/// <summary>
		/// Place Files to copy operation.
		/// </summary>
		/// <param name="files">List of Files to be copied.</param>
		public void SetCopyFiles(IList<Item> files)
		{
			ArgumentValidator.ValidateList(files, "files");

			lock (this)
			{
				this.type = CutCopyType.Copy;
				this.folders = new List<BoxnetFolder>();
				this.files = files;
			}

			OnUpdated();
		}

		/// <summary>
		/// Creates Cut icon overlay on the provided image.
		/// </summary>
		/// <param name="image">Image to handle.</param>
		/// <returns>Image with cut icon overlay.</returns>
		public static Image GenerateCutImageOverlay(Image image)
		{
			return ImageUtility.GenerateOverlay(image, GeneralResources.Cut);
		}

		/// <summary>
		/// Creates Copy icon overlay on the provided image.
		/// </summary>
		/// <param name="image">Image to handle.</param>
		/// <returns>Image with copy icon overlay.</returns>
		public static Image GenerateCopyImageOverlay(Image image)
		{
			return ImageUtility.GenerateOverlay(image, GeneralResources.Copy);
		}

		/// <summary>
		/// Invokes OperationType updated event.
		/// </summary>
		private void OnUpdated()
		{
			// The field is read twice without a local copy, so a handler removed on another thread
			// between the check and the call can leave it null.
			if (this.updated != null)
			{
				this.updated(this, EventArgs.Empty);
			}
		}
	}
}
