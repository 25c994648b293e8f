/*
 * Defines the exception that CheckForUpgrade throws when an upgrade step, the version bookkeeping,
 * the commit or the vacuum fails.
 */
namespace Teldera.SQLite {
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SQLiteDBSchemaUpgraderException : Exception {
        public SQLiteDBSchemaUpgraderException() {}
        public SQLiteDBSchemaUpgraderException(string message) : base(message) { }
        /// <summary>
        /// CheckForUpgrade uses this constructor to keep the original failure as the cause.
        /// </summary>
        public SQLiteDBSchemaUpgraderException(string message,
            Exception cause) : base(message, cause) { }
        protected SQLiteDBSchemaUpgraderException(SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
