/*
 * Bundles the upload settings for one site and library: its property rules, a column-type map, the
 * modifiable columns and optional allowed values per column. Each constructor copies every
 * collection it keeps and wraps the copy read-only, so later changes by the caller do not reach
 * the rule set and code using the getters cannot alter it. Lookups fall back to defaults instead
 * of failing: a column missing from the type map reads as text, and a column with no listed values
 * gets an empty list.
 */
using System.Collections.Generic;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Plugin.DataSource.SharePoint
{
    public class UploadRuleSet
    {
        // site: absolute URL of the site
        private readonly string site;
        // library: absolute URL of the library
        private readonly string library;
        // rules: list of rules
        private readonly IList<UploadPropertyRule> rules;
        // columnTypes: mapping for the column name and column type
        private readonly IDictionary<string, ColumnType> columnTypes;
        // modifiableColumns: columns that can be modified
        private readonly IList<string> modifiableColumns;
        // columnValues (optional): mapping the list column to its enumerate values
        private readonly IDictionary<string, List<string>> columnValues;

        /// <summary>
        /// Only rules, columnTypes and modifiableColumns are validated, and site and library are
        /// not checked; this lets EmptyRuleSet pass null for both.
        /// </summary>
        public UploadRuleSet(string site, string library, IList<UploadPropertyRule> rules, IDictionary<string, ColumnType> columnTypes, IList<string> modifiableColumns)
        {
            ArgumentValidator.ValidateList(rules, "rules");
            ArgumentValidator.ValidateNotNull(columnTypes, "columnTypes");
            ArgumentValidator.ValidateListStrings(modifiableColumns, "modifiableColumns");

            this.site = site;
            this.library = library;
            // Copying before wrapping gives the read-only view a snapshot rather than the caller's
            // live list.
            this.rules = Algorithms.ReadOnly(new List<UploadPropertyRule>(rules));
            this.columnTypes = Algorithms.ReadOnly(new Dictionary<string, ColumnType>(columnTypes));
            this.modifiableColumns = Algorithms.ReadOnly(new List<string>(modifiableColumns));
        }

        public UploadRuleSet(string site,
                             string library,
                             IList<UploadPropertyRule> rules,
                             IDictionary<string, ColumnType> columnTypes,
                             IList<string> modifiableColumns,
                             IDictionary<string, List<string>> columnValues) 
            : this(site, library, rules, columnTypes, modifiableColumns)
        {
            // columnValues must be non-null here; when the five-argument constructor is used
            // alone, the field stays null, and GetColumnValues allows for that.
            ArgumentValidator.ValidateNotNull(columnValues, "columnValues");
            this.columnValues = Algorithms.ReadOnly(new Dictionary<string, List<string>>(columnValues));
        }

        // Shared empty instance
        static public readonly UploadRuleSet EmptyRuleSet = new UploadRuleSet(null, null, new List<UploadPropertyRule>(), new Dictionary<string, ColumnType>(), new List<string>());

        public string Site
        {
            get { return site; }
        }

        public string Library
        {
            get { return library; }
        }

        public IList<UploadPropertyRule> Rules
        {
            get { return rules; }
        }

        public IDictionary<string, ColumnType> ColumnTypes
        {
            get { return columnTypes; }
        }

        public IList<string> ModifiableColumns
        {
            get { return modifiableColumns; }
        }

        public ColumnType GetColumnType(string column)
        {
            // Return text by default
            ColumnType type = ColumnType.Text;
            // A name absent from columnTypes yields ColumnType.Text instead of a
            // KeyNotFoundException from the indexer.
            if (columnTypes.ContainsKey(column))
            {
                type = columnTypes[column];
            }
            return type;
        }

        // If column value is not available in the list return a clean list
        public List<string> GetColumnValues(string column)
        {
            // A null columnValues and a missing key both produce a new empty list, so callers can
            // add to it without affecting this set; a list that is found is returned as stored.
            if (columnValues != null && columnValues.ContainsKey(column))
            {
                return columnValues[column];
            }
            else
            {
                return new List<string>();
            }
        }
    }
}
