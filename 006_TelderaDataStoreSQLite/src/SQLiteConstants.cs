namespace Teldera.DataStore.SQLite
{
    /// <summary>
    /// Names and statements of the items table (the tables themselves are in Schema.sql).
    /// </summary>
    internal static class SQLiteConstants
    {
        public const string TABLE_ITEM = "TelderaItems";

        public const string COLUMN_ITEM_ID = "ID";
        public const string COLUMN_ITEM_PATH = "Path";
        public const string COLUMN_ITEM_SOURCE = "Source";
        public const string COLUMN_ITEM_TYPE = "Type";
        public const string COLUMN_ITEM_DESCRIPTION = "Description";
        public const string COLUMN_ITEM_PERSON = "Person";
        public const string COLUMN_ITEM_DATE = "Date";
        public const string COLUMN_ITEM_INFO = "Info";
        public const string COLUMN_ITEM_DATA = "Data";

        /// <summary>The columns written by an insert, in the order of its parameters.</summary>
        public const string COLUMNS_LIST_ITEM = "[ID],[Path],[Source],[Type],[Description],[Person],[Date],[Info],[Data]";

        /// <summary>The columns read by <see cref="EntityMapper.ReadItem"/>, in this order.</summary>
        public const string COLUMNS_LIST_ITEM_ALL = "[Key]," + COLUMNS_LIST_ITEM;

        public const string COLUMNS_COUNT_ALL = "*";

        public const string INSERT_ITEM_FORMAT = "insert or ignore into [" + TABLE_ITEM + "] ({0}) values (?,?,?,?,?,?,?,?,?)";
        public const string QUERY_ITEM_FORMAT = "select {0} from [{1}]";
        public const string COUNT_ITEM_FORMAT = "select count({0}) from [{1}]";
        public const string WHERE = " where ";

        public const string WHERE_OR_SOURCE_ID_TYPE = "select [Key],[ID],[Source],[Type] from [" + TABLE_ITEM + "] where ";
        public const string OR_SOURCE_ID_TYPE = "([ID]=? and [Source]=? and [Type]=?) or";
    }
}
