using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A row of the mail list: the mail's subject and sender.
	/// </summary>
	public class MailViewRow : BaseSectionViewRow<MailViewItem>
	{
		public MailViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns, Color backColor)
			: base(index, toolTip, columns, backColor, null)
		{
		}

		/// <summary>The label showing the mail.</summary>
		public LightweightRichLabel MailLabel
		{
			get { return TextLabel; }
		}

		protected override string GetText(MailViewItem item)
		{
			return string.IsNullOrEmpty(item.DataStoreItem.Person)
				? item.DataStoreItem.Description
				: string.Format("{0} - {1}", item.DataStoreItem.Description, item.DataStoreItem.Person);
		}
	}
}
