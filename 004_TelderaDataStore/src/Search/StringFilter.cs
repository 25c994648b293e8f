using System;

namespace Teldera.Search
{
    /// <summary>
    /// A filter on strings, such as tag names.
    /// </summary>
    public class StringFilter
    {
        private readonly string m_Value;

        /// <param name="value">The value to look for.</param>
        /// <param name="filterType">How to match it; <see cref="FilterType.Contains"/> is the only kind.</param>
        public StringFilter(string value, FilterType filterType)
        {
            m_Value = value ?? string.Empty;
        }

        /// <summary>
        /// Returns true if the string satisfies the filter.
        /// </summary>
        public bool IsFilterSatisfied(string value)
        {
            return value != null && value.IndexOf(m_Value, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
