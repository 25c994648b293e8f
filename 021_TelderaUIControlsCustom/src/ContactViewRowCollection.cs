using System.Collections.Generic;
using System.Drawing;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The rows of the contact list: a divider, then the icon and text.
	/// </summary>
	public class ContactViewRowCollection : BaseListViewRowCollection<ContactViewItem, ContactViewRow>
	{
		private static readonly IList<ListViewColumn> Columns0 = new List<ListViewColumn>
		{
			new ListViewColumn(ListViewColumnType.Divider, 2),
			new ListViewColumn(ListViewColumnType.Image, 16),
			new ListViewColumn(ListViewColumnType.RichLabel, -1)
		};

		public ContactViewRowCollection()
		{
			Columns = Columns0;
			ColumnsResizable = false;
			RowHeight = 20;
		}

		protected override ContactViewRow CreateRow(int index, IList<ListViewColumn> columns)
		{
			return new ContactViewRow(index, ToolTip, columns, Colors.White);
		}

		protected override void DisposeRow(ContactViewRow row)
		{
			row.Dispose();
		}
	}
}
