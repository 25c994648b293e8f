using System.Collections.Generic;
using System.Drawing;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// Represents a collection of <see cref="TagViewRow"/>.
	/// </summary>
	public class TagViewRowCollection : BaseListViewRowCollection<TagViewItem, TagViewRow>
	{
		#region Fields

		/// <summary>
		/// Index of the the icon column.
		/// </summary>
		public const int ICON_COLUMN_INDEX = 1;

		/// <summary>
		/// Index of the the name column.
		/// </summary>
		public const int NAME_COLUMN_INDEX = 2;

		/// <summary>
		/// Read only when a row is created, so changing it later leaves existing rows in their old
		/// colour.
		/// </summary>
		private Color backColor = Colors.White;
		/// <summary>
		/// One cache per collection, shared by every row it creates.
		/// </summary>
		private readonly IconImageCache iconImageCache = new IconImageCache();
		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of <see cref="TagViewRowCollection"/>.
		/// </summary>
		public TagViewRowCollection()
		{
			// Columns0 is static, so every collection shares the same column list instance.
			Columns = Columns0;
			ColumnsResizable = false;
			// Row height in pixels; fits the 16-pixel icon column.
			RowHeight = 20;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the back color.
		/// </summary>
		public Color BackColor
		{
			get
			{
				return backColor;
			}
			set
			{
				backColor = value;
			}
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Creates a new instance of <see cref="TagViewRow"/>.
		/// </summary>
		protected override TagViewRow CreateRow(
			int index, IList<ListViewColumn> columns)
		{
			// Each row captures backColor and the cache at creation time.
			return new TagViewRow(index, ToolTip, columns, backColor, iconImageCache);
		}

		/// <summary>
		/// Disposes the row.
		/// </summary>
		protected override void DisposeRow(TagViewRow row)
		{
			row.Dispose();
		}
		#endregion

		#region Private Readonly
		/// <summary>
		/// Order fixes the column indexes: divider 0, icon 1, name 2, matching the constants and
		/// TagViewRow's accessors. Width -1 on the name column is passed as given.
		/// </summary>
		private static readonly IList<ListViewColumn> Columns0 = new List<ListViewColumn>
		{
			new ListViewColumn(ListViewColumnType.Divider, 2),
			new ListViewColumn(ListViewColumnType.Image, 16),
			new ListViewColumn(ListViewColumnType.RichLabel, -1)
		};
		#endregion
	}
}
