using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.Utility.UI;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The list of files. Files can be dropped on it. A drag out of a row raises
	/// <see cref="DragStart"/>, or <see cref="LinkDragStart"/> when it starts on the row's link
	/// image; a double-click raises <see cref="RowDoubleClick"/>.
	/// </summary>
	public class FileListView : BaseGenericListView<FileViewItem, FileViewRow>
	{
		public FileListView()
			: base(new FileViewRowCollection())
		{
			AllowDrop = true;
			RowCollection.RowCreated += RowCollectionRowCreated;
			RowCollection.RowDisposed += RowCollectionRowDisposed;
		}

		/// <summary>Raised when files are dragged out of the list.</summary>
		public event EventHandler<DragStartEventArgs> DragStart;

		/// <summary>Raised when a file's link is dragged out of the list.</summary>
		public event EventHandler<DragStartEventArgs> LinkDragStart;

		/// <summary>Raised when a row is double-clicked.</summary>
		public event EventHandler RowDoubleClick;

		protected virtual void OnDragStart(DragStartEventArgs e)
		{
			if (DragStart != null)
			{
				DragStart(this, e);
			}
		}

		protected virtual void OnLinkDragStart(DragStartEventArgs e)
		{
			if (LinkDragStart != null)
			{
				LinkDragStart(this, e);
			}
		}

		protected virtual void OnRowDoubleClick(EventArgs e)
		{
			if (RowDoubleClick != null)
			{
				RowDoubleClick(this, e);
			}
		}

		private void RowCollectionRowCreated(object sender, ListViewRowEventArgs<FileViewRow> e)
		{
			e.Row.DragStart += RowDragStart;
			e.Row.DoubleClick += RowDoubleClicked;
		}

		private void RowCollectionRowDisposed(object sender, ListViewRowEventArgs<FileViewRow> e)
		{
			e.Row.DragStart -= RowDragStart;
			e.Row.DoubleClick -= RowDoubleClicked;
		}

		private void RowDragStart(object sender, MouseEventArgs e)
		{
			FileViewRow row = (FileViewRow)sender;
			if (SelectedItems.Count == 0)
			{
				return;
			}

			// The point is handed on in the list's coordinates.
			Point point = PointToClient(row.RowControl.PointToScreen(e.Location));
			var args = new DragStartEventArgs(e.Button, e.Clicks, point.X, point.Y, e.Delta);
			if (row.IsLinkDragPoint(e.Location))
			{
				OnLinkDragStart(args);
			}
			else
			{
				OnDragStart(args);
			}
		}

		private void RowDoubleClicked(object sender, EventArgs e)
		{
			OnRowDoubleClick(e);
		}
	}
}
