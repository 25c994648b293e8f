namespace Teldera.UI.Controls
{
    /// <summary>
    /// What a list view column shows. The second set of names (used by the Roughneck rows)
    /// stands for the same three kinds.
    /// </summary>
    public enum ListViewColumnType
    {
        /// <summary>An empty, coloured strip.</summary>
        Divider,
        /// <summary>An image.</summary>
        Image,
        /// <summary>A rich label with key word highlighting.</summary>
        RichLabel,

        AlignCenter = Divider,
        NoEdit = Image,
        AlignLeft = RichLabel
    }
}
