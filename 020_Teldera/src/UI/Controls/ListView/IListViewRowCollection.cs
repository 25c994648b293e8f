namespace Teldera.UI.Controls
{
    /// <summary>
    /// The rows of a row based list view.
    /// </summary>
    public interface IListViewRowCollection<TItem>
    {
        int Count { get; set; }

        IListViewRow<TItem> this[int index] { get; }
    }
}
