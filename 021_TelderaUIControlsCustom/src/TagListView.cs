using Teldera.UI.Controls;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The list of tags on the Tags page.
	/// </summary>
	public class TagListView : BaseGenericListView<TagViewItem, TagViewRow>
	{
		public TagListView()
			: base(new TagViewRowCollection())
		{
		}
	}
}
