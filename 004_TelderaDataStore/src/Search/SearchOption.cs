using System.Data;
using System.Text;
using Teldera.Utility;

namespace Teldera.Search
{
    /// <summary>
    /// Sorting and paging of the results of a search.
    /// </summary>
    public class SearchOption
    {
        /// <summary>
        /// The sort order.
        /// </summary>
        public enum Order
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// The column to sort by (see <see cref="SimpleSearchQuery.GetColumnName"/>), or null for no sorting.
        /// </summary>
        public string SortBy { get; set; }

        public Order SortOrder { get; set; }

        /// <summary>
        /// The maximum number of results, or 0 for all of them.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Appends the ordering and the limit to a query, after its where clause. The limit is a
        /// placeholder, bound by <see cref="AddParameters"/>.
        /// </summary>
        public void AppendClause(StringBuilder sql)
        {
            if (!string.IsNullOrEmpty(SortBy))
            {
                sql.Append(" order by [").Append(SortBy).Append(SortOrder == Order.Descending ? "] desc" : "] asc");
            }

            if (PageSize > 0)
            {
                sql.Append(" limit ?");
            }
        }

        /// <summary>
        /// Adds the value of the placeholder of <see cref="AppendClause"/> to a command.
        /// </summary>
        public void AddParameters(IDbCommand command)
        {
            if (PageSize > 0)
            {
                SQLUtility.AddParameter(command, null, PageSize, DbType.Int32);
            }
        }
    }
}
