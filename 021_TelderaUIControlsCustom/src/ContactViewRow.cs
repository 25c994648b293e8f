using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A row of the contact list: the contact's picture and name.
	/// </summary>
	public class ContactViewRow : BaseSectionViewRow<ContactViewItem>
	{
		public ContactViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns, Color backColor)
			: base(index, toolTip, columns, backColor, null)
		{
		}

		/// <summary>The label showing the contact's name.</summary>
		public LightweightRichLabel ContactNameLabel
		{
			get { return TextLabel; }
		}

		protected override string GetText(ContactViewItem item)
		{
			return item.DataStoreItem.Description;
		}
	}
}
