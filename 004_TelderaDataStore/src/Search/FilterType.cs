namespace Teldera.Search
{
    /// <summary>
    /// How a <see cref="StringFilter"/> matches a string.
    /// </summary>
    public enum FilterType
    {
        /// <summary>The string contains the filter value, ignoring case.</summary>
        Contains
    }
}
