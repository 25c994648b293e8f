using System.Data;
using Teldera.Entities;

namespace Teldera.Search
{
    /// <summary>
    /// A condition on the items of the data store.
    /// </summary>
    public interface ISearchQuery
    {
        /// <summary>
        /// Returns the condition as an SQL clause on the items table. Values are not written into
        /// the clause: it holds one "?" placeholder per value, bound by <see cref="AddParameters"/>.
        /// </summary>
        string ToSqlClause();

        /// <summary>
        /// Adds the values of the placeholders of <see cref="ToSqlClause"/> to a command, in order.
        /// </summary>
        void AddParameters(IDbCommand command);

        /// <summary>
        /// Returns true if an item satisfies the condition.
        /// </summary>
        bool IsQuerySatisfied(Item item);
    }
}
