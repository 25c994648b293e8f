/*
 * Keeps the SQLite data store's failure messages as compile-time constants in one internal class.
 */
namespace Teldera.Utility
{
    /// <summary>
    /// Messages of the SQLite data store.
    /// </summary>
    internal static class Strings
    {
        public const string Store_CreatedItems_Failed = "Failed to create items.";
        public const string Store_UpdateItems_Failed = "Failed to update items.";
        /// <summary>
        /// The {0} slot is a composite format placeholder, to be filled through string.Format
        /// before display.
        /// </summary>
        public const string Store_GetItem_Failed = "Failed to get the items matching {0}.";
        public const string Store_CountItems_Failed = "Failed to count the items matching {0}.";
        public const string Store_InvalidEventArgs = "Unknown event arguments.";
    }
}
