/*
 * Holds the message text used when deleting items fails.
 */
namespace Teldera.DataStore.SQLite
{
    internal static class SQLiteMessages
    {
        public const string DeleteItemsFailed = "Failed to delete items.";
    }
}
