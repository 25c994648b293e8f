using Teldera.Entities;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A file of the data store in the file list.
	/// </summary>
	public class FileViewItem : BaseSectionViewItem
	{
		public FileViewItem(Item dataStoreItem)
			: base(dataStoreItem)
		{
		}

		/// <summary>
		/// Whether the file's link may be dragged out of the list (its data source can share it).
		/// </summary>
		public bool LinkDragAllowed { get; set; }
	}
}
