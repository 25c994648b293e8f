namespace Teldera.DataStore.SQLite.DataSource
{
    /// <summary>
    /// Terms of the record tables' SQL.
    /// </summary>
    internal static class CommandTerm
    {
        /// <summary>The condition on searchable field {0}; its value is a parameter.</summary>
        public const string CHAR_ESCAPING_CONDITION = "searchableField{0} = ?";
    }
}
