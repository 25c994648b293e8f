namespace Teldera.Utility {

    /// <summary>
    ///     Collection whose items can be added and removed in bulk.
    /// </summary>
    /// <typeparam name="T">Item type.</typeparam>
    public interface IBulkCollection<T> : System.Collections.Generic.ICollection<T> {

        /// <summary>
        ///     Appends a specified set of elements to the collection.
        /// </summary>
        /// <param name="items">Items to add.</param>
        void Add(System.Collections.Generic.IEnumerable<T> items);

        /// <summary>
        ///     Removes a specified set of elements to the collection.
        /// </summary>
        /// <param name="items">Items to remove.</param>
        /// <returns>
        ///     Return whether any item is removed or not.
        /// </returns>
        bool Remove(System.Collections.Generic.IEnumerable<T> items);
    }
}
