namespace Teldera.Search
{
    /// <summary>
    /// How a property of an item is compared with a value.
    /// </summary>
    public enum ComparisonType
    {
        /// <summary>The property equals the value.</summary>
        Equal,

        /// <summary>The property matches the value as an SQL LIKE pattern (% and _ wildcards,
        /// escaped as <see cref="SimpleSearchQuery.EscapeLikeValue"/> does), ignoring case.</summary>
        Like
    }
}
