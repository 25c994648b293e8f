using System.Drawing;
using Teldera.Entities;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A contact of the data store in the contact list, with its picture.
	/// </summary>
	public class ContactViewItem : BaseSectionViewItem
	{
		public ContactViewItem(Item dataStoreItem, Image image)
			: base(dataStoreItem)
		{
			Icon = image;
		}
	}
}
