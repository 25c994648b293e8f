/*
 * Static helpers for collections: adding a sequence to a collection, a null-tolerant non-empty
 * test, and splitting PowerCollections pairs into two parallel lists.
 */
namespace Teldera.Utility {
    using System.Collections.Generic;
    using Wintellect.PowerCollections;

    /// <summary>
    ///     Collection helpers.
    /// </summary>
    public static class CollectionsUtility {

        public static void Add<T>(ICollection<T> collection, IEnumerable<T> items) {
            ArgumentValidator.ValidateNotNull(collection, "collection");
            ArgumentValidator.ValidateNotNull(items, "items");
            // Items are added one by one in enumeration order, so an exception from Add leaves the
            // earlier items already in the collection.
            foreach (T item in items) {
                collection.Add(item);
            }
        }

        public static bool IsNotEmpty<T>(ICollection<T> collection) {
            // Null counts as empty, so this returns false instead of throwing.
            return collection != null && collection.Count > 0;
        }

        /// <summary>
        ///     Splits pairs into the list of their first and the list of their second values, in step.
        /// </summary>
        public static Pair<IList<TFirst>, IList<TSecond>> GetLists<TFirst, TSecond>(IEnumerable<Pair<TFirst, TSecond>> pairs) {
            ArgumentValidator.ValidateNotNull(pairs, "pairs");
            List<TFirst> firsts = new List<TFirst>();
            List<TSecond> seconds = new List<TSecond>();
            foreach (Pair<TFirst, TSecond> pair in pairs) {
                firsts.Add(pair.First);
                seconds.Add(pair.Second);
            }
            // Pairs (a,1),(b,2) give ([a,b],[1,2]); index i of both lists always comes from the
            // same pair.
            return new Pair<IList<TFirst>, IList<TSecond>>(firsts, seconds);
        }
    }
}
