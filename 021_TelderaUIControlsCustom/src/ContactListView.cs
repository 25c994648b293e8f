using Teldera.UI.Controls;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The list of contacts.
	/// </summary>
	public class ContactListView : BaseGenericListView<ContactViewItem, ContactViewRow>
	{
		public ContactListView()
			: base(new ContactViewRowCollection())
		{
		}
	}
}
