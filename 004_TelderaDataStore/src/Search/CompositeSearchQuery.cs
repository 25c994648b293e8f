/*
 * Combines several search queries into one, both as an SQL where clause with positional parameters
 * and as an in-memory test on an item. The clause and the parameters are built by walking the same
 * list in the same order, so each child's placeholders line up with the values it binds.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.Search
{
    /// <summary>
    /// A query made of other queries, combined by a <see cref="CompositionType"/>.
    /// </summary>
    public class CompositeSearchQuery : ISearchQuery
    {
        private readonly CompositionType m_CompositionType;
        private readonly IList<ISearchQuery> m_Queries;

        public CompositeSearchQuery(CompositionType compositionType, params ISearchQuery[] queries)
            : this(compositionType, (IEnumerable<ISearchQuery>)queries)
        {
        }

        public CompositeSearchQuery(CompositionType compositionType, IEnumerable<ISearchQuery> queries)
        {
            ArgumentValidator.ValidateNotNull(queries, "queries");
            m_CompositionType = compositionType;
            // Copies the queries, so later changes to the caller's collection do not alter this
            // query.
            m_Queries = new List<ISearchQuery>(queries);
        }

        public string ToSqlClause()
        {
            // With no queries, as IsQuerySatisfied: a union matches no item, an intersection every item.
            if (m_Queries.Count == 0)
            {
                return m_CompositionType == CompositionType.Union ? "(0)" : "(1)";
            }
            string separator = m_CompositionType == CompositionType.Union ? " or " : " and ";
            // Two children under Union give "(c1 or c2)"; the outer parentheses keep the group
            // whole when it is nested in another composite.
            return "(" + string.Join(separator, m_Queries.Select(query => query.ToSqlClause()).ToArray()) + ")";
        }

        public void AddParameters(IDbCommand command)
        {
            foreach (ISearchQuery query in m_Queries)
            {
                query.AddParameters(command);
            }
        }

        public bool IsQuerySatisfied(Item item)
        {
            return m_CompositionType == CompositionType.Union
                ? m_Queries.Any(query => query.IsQuerySatisfied(item))
                : m_Queries.All(query => query.IsQuerySatisfied(item));
        }
    }
}
