using Teldera.UI.Controls;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The list of mails.
	/// </summary>
	public class MailListView : BaseGenericListView<MailViewItem, MailViewRow>
	{
		public MailListView()
			: base(new MailViewRowCollection())
		{
		}
	}
}
