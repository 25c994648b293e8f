namespace Teldera.UI.Controls
{
    /// <summary>
    /// A row of a row based list view, showing one item.
    /// </summary>
    public interface IListViewRow<TItem>
    {
        TItem Item { get; set; }

        bool IsSelected { get; set; }
    }
}
