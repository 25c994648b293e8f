namespace Teldera.UI.Controls
{
    /// <summary>
    /// A column of a row based list view. Width is in pixels (-1: takes the remaining width) or,
    /// for resizable columns, a proportion; a resize writes pixel widths back.
    /// </summary>
    public class ListViewColumn
    {
        public ListViewColumn(ListViewColumnType type, int width)
        {
            Type = type;
            Width = width;
        }

        public ListViewColumnType Type { get; private set; }

        public int Width { get; set; }
    }
}
