using System.Collections.Generic;
using System.Drawing;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The rows of the file list: a divider, then the icon, name and link image.
	/// </summary>
	public class FileViewRowCollection : BaseListViewRowCollection<FileViewItem, FileViewRow>
	{
		private static readonly IList<ListViewColumn> Columns0 = new List<ListViewColumn>
		{
			new ListViewColumn(ListViewColumnType.Divider, 2),
			new ListViewColumn(ListViewColumnType.Image, 16),
			new ListViewColumn(ListViewColumnType.RichLabel, -1),
			new ListViewColumn(ListViewColumnType.Image, 16)
		};

		public FileViewRowCollection()
		{
			Columns = Columns0;
			ColumnsResizable = false;
			RowHeight = 20;
		}

		protected override FileViewRow CreateRow(int index, IList<ListViewColumn> columns)
		{
			return new FileViewRow(index, ToolTip, columns, Colors.White);
		}

		protected override void DisposeRow(FileViewRow row)
		{
			row.Dispose();
		}
	}
}
