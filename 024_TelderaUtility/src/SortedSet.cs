namespace Teldera.Utility {
    using System.Collections.Generic;

    /// <summary>
    ///     A set of distinct items kept in their sort order (the items' own ordering, or the given
    ///     comparer's).
    /// </summary>
    public class SortedSet<T> : System.Collections.Generic.SortedSet<T> {

        public SortedSet() {
        }

        public SortedSet(IComparer<T> comparer)
            : base(comparer) {
        }
    }
}
