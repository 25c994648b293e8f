namespace Teldera.Utility {

    /// <summary>
    ///     Encapsulates the type of change that was performed on a collection.
    /// </summary>
    public enum CollectionChangeType {

        /// <summary>
        ///     New items were added to the collection.
        /// </summary>
        ItemsAdded,

        /// <summary>
        ///     Items were updated.
        /// </summary>
        ItemsUpdated,

        /// <summary>
        ///     Existing items were removed from the collection.
        /// </summary>
        ItemsRemoved,

        /// <summary>
        ///     The whole collection was cleared.
        /// </summary>
        CollectionCleared,

        /// <summary>
        ///     The collection was reset.
        /// </summary>
        CollectionReset,
    }
}
