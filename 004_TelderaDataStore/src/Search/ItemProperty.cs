namespace Teldera.Search
{
    /// <summary>
    /// The properties of an item that a query can compare; <see cref="SimpleSearchQuery.GetColumnName"/>
    /// gives the column of the items table each one is stored in.
    /// </summary>
    public enum ItemProperty
    {
        Id,
        Source,
        ItemType,
        Path,
        Info,
        Provider,
        Permalink,
        WebLink,
        FeatureType,
        Collection,
        Name,
        PrintName
    }
}
