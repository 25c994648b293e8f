/*
 * Defines the exception that the integrity checker raises when no backup file exists, or when
 * checking, restoring or backing up the database fails.
 */
namespace Teldera.SQLite {
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SQLiteDBIntegrityCheckerException : Exception {
        public SQLiteDBIntegrityCheckerException() {}
        public SQLiteDBIntegrityCheckerException(string message) : base(message) { }
        /// <summary>
        /// Used to wrap unexpected failures, keeping the original error as the cause.
        /// </summary>
        public SQLiteDBIntegrityCheckerException(string message,
            Exception cause) : base(message, cause) { }
        protected SQLiteDBIntegrityCheckerException(SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
