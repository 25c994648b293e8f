/*
 * Tests one item property against one value, either as an SQL condition on the items table with a
 * single bound parameter or directly on an Item. Several properties share a column, so
 * GetColumnName decides both the SQL column and, through GetValue, which Item member the in-memory
 * test reads. Like patterns are turned into anchored regular expressions so that the in-memory
 * test follows the SQL LIKE rules, escape character included.
 */
using System;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.Search
{
    /// <summary>
    /// A query comparing one property of the items with a value.
    /// </summary>
    public class SimpleSearchQuery : ISearchQuery
    {
        /// <summary>
        /// The escape character of LIKE patterns.
        /// </summary>
        public const char LIKE_ESCAPE = '\\';

        private readonly ItemProperty m_Property;
        private readonly ComparisonType m_ComparisonType;
        private readonly string m_Value;
        private readonly bool m_IgnoreCase;

        public SimpleSearchQuery(ItemProperty property, ComparisonType comparisonType, string value)
            : this(property, comparisonType, value, false)
        {
        }

        /// <param name="ignoreCase">True to compare an <see cref="ComparisonType.Equal"/> value ignoring case
        /// (a <see cref="ComparisonType.Like"/> pattern always ignores it).</param>
        public SimpleSearchQuery(ItemProperty property, ComparisonType comparisonType, string value, bool ignoreCase)
        {
            m_Property = property;
            m_ComparisonType = comparisonType;
            m_Value = value;
            m_IgnoreCase = ignoreCase;
        }

        /// <summary>
        /// Escapes the LIKE wildcards (% and _) and the escape character in a value, so that it
        /// matches literally in a <see cref="ComparisonType.Like"/> pattern.
        /// </summary>
        public static string EscapeLikeValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            // A null value escapes to an empty string; for example "50%_off" becomes "50\%\_off".
            foreach (char c in value ?? string.Empty)
            {
                if (c == LIKE_ESCAPE || c == '%' || c == '_')
                {
                    escaped.Append(LIKE_ESCAPE);
                }
                escaped.Append(c);
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Returns the column of the items table that holds a property.
        /// </summary>
        public static string GetColumnName(ItemProperty property)
        {
            // Properties that share a case share a column: Provider and FeatureType both read
            // Source, so a query on either compares the same data.
            switch (property)
            {
                case ItemProperty.Id:
                    return "ID";
                case ItemProperty.Source:
                case ItemProperty.Provider:
                case ItemProperty.FeatureType:
                    return "Source";
                case ItemProperty.ItemType:
                case ItemProperty.Collection:
                    return "Type";
                case ItemProperty.Path:
                case ItemProperty.Permalink:
                    return "Path";
                case ItemProperty.Info:
                case ItemProperty.WebLink:
                    return "Info";
                case ItemProperty.Name:
                case ItemProperty.PrintName:
                    return "Description";
                default:
                    // Only a value outside the enum reaches here.
                    throw new ArgumentOutOfRangeException("property", property, null);
            }
        }

        public string ToSqlClause()
        {
            string column = "[" + GetColumnName(m_Property) + "]";
            if (m_ComparisonType == ComparisonType.Like)
            {
                // The ESCAPE clause names the same character that EscapeLikeValue and LikeToRegex
                // treat as the escape, giving for example "[Path] like ? escape '\'".
                return column + " like ? escape '" + LIKE_ESCAPE + "'";
            }
            // Collate nocase makes the SQL equality ignore case, in step with the
            // OrdinalIgnoreCase comparison in IsQuerySatisfied.
            return m_IgnoreCase ? column + " = ? collate nocase" : column + " = ?";
        }

        public void AddParameters(IDbCommand command)
        {
            // Binds exactly one value for the one placeholder that ToSqlClause writes; a null
            // value is bound as it is.
            SQLUtility.AddParameter(command, null, m_Value, DbType.String);
        }

        public bool IsQuerySatisfied(Item item)
        {
            string value = GetValue(item);
            // An item with no value in the column, or a query with a null value, never matches.
            if (value == null || m_Value == null)
            {
                return false;
            }
            if (m_ComparisonType == ComparisonType.Like)
            {
                // Singleline lets "." cross line breaks, as a LIKE wildcard matches any character.
                return Regex.IsMatch(value, LikeToRegex(m_Value), RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            return string.Equals(value, m_Value, m_IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private string GetValue(Item item)
        {
            // Switches on the column rather than the property, so every property mapped to one
            // column reads the same Item member; Name and PrintName reach Description through the
            // default branch.
            switch (GetColumnName(m_Property))
            {
                case "ID":
                    return item.Id;
                case "Source":
                    return item.Source;
                case "Type":
                    // The type is compared by its enum name.
                    return item.Type.ToString();
                case "Path":
                    return item.Path;
                case "Info":
                    return item.Info;
                default:
                    return item.Description;
            }
        }

        private static string LikeToRegex(string pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                // An escape followed by a character makes that character literal; a lone escape at
                // the end falls through and matches a backslash itself.
                if (c == LIKE_ESCAPE && i + 1 < pattern.Length)
                {
                    regex.Append(Regex.Escape(pattern[++i].ToString()));
                }
                else if (c == '%')
                {
                    regex.Append(".*");
                }
                else if (c == '_')
                {
                    regex.Append('.');
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            // Anchoring makes the whole value match, as LIKE does: "ab_" gives ^ab.$ and "a\%b%"
            // gives ^a%b.*$.
            return regex.Append('$').ToString();
        }
    }
}
