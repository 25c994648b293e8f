using Teldera.Entities;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A mail of the data store in the mail list.
	/// </summary>
	public class MailViewItem : BaseSectionViewItem
	{
		public MailViewItem(Item dataStoreItem)
			: base(dataStoreItem)
		{
		}
	}
}
