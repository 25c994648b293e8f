namespace Teldera.Search
{
    /// <summary>
    /// How several conditions are combined.
    /// </summary>
    public enum CompositionType
    {
        /// <summary>Every condition must hold (intersection).</summary>
        And,

        /// <summary>Any condition may hold (union).</summary>
        Union
    }
}
