using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A row of the file list: the file's icon and name, and, for a file whose link may be dragged
	/// out, a link image the link is dragged from.
	/// </summary>
	public class FileViewRow : BaseSectionViewRow<FileViewItem>
	{
		/// <summary>Index of the link column.</summary>
		public const int LINK_COLUMN_INDEX = 3;

		public FileViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns, Color backColor)
			: base(index, toolTip, columns, backColor, null)
		{
		}

		/// <summary>The label showing the file's name.</summary>
		public LightweightRichLabel FileNameLabel
		{
			get { return TextLabel; }
		}

		/// <summary>The image the file's link is dragged from.</summary>
		public LightweightImageControl LinkBox
		{
			get { return ColumnControls[LINK_COLUMN_INDEX] as LightweightImageControl; }
		}

		public override FileViewItem Item
		{
			set
			{
				base.Item = value;
				LinkBox.Image = value.LinkDragAllowed ? LinkShareImages.CopytoClipboard : null;
			}
		}

		/// <summary>
		/// Whether a drag starting at the point (in the row's coordinates) drags the file's link.
		/// </summary>
		public bool IsLinkDragPoint(Point point)
		{
			return Item != null && Item.LinkDragAllowed && LinkBox.Bounds.Contains(point);
		}

		protected override string GetText(FileViewItem item)
		{
			return item.DataStoreItem.Description;
		}
	}
}
