namespace Teldera.Utility {

    /// <summary>
    ///     Dictionary whose item can be edited in bulk.
    /// </summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="TValue">Value type.</typeparam>
    public interface IBulkDictionary<TKey, TValue> : System.Collections.Generic.IDictionary<TKey, TValue> {

        /// <summary>
        ///     Appends a specified set of elements to the dictionary.
        /// </summary>
        /// <param name="keys">Keys to add.</param>
        /// <param name="values">Values to add.</param>
        void Add(System.Collections.Generic.IEnumerable<TKey> keys, System.Collections.Generic.IEnumerable<TValue> values);

        /// <summary>
        ///     Replaces the entire collection with a specified set of elements.
        /// </summary>
        /// <value>Values to set.</value>
        /// <param name="keys">Keys to set.</param>
        System.Collections.Generic.IEnumerable<TValue> this[System.Collections.Generic.IEnumerable<TKey> keys] {
            // Set-only indexer. Keys and values pair up by position.
            set;
        }

        /// <summary>
        ///     Removes a specified set of elements to the dictionary.
        /// </summary>
        /// <param name="keys">Keys to remove.</param>
        /// <returns>
        ///     Return whether any item is removed or not.
        /// </returns>
        bool Remove(System.Collections.Generic.IEnumerable<TKey> keys);
    }
}
