/*
 * Defines the exception that GetConnection throws, after logging, when creating or opening the
 * SQLite connection fails.
 */
namespace Teldera.SQLite {
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class SQLiteConnectionException : Exception {
        public SQLiteConnectionException() {}
        public SQLiteConnectionException(string message) : base(message) { }
        public SQLiteConnectionException(string message,
                      Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Serialization constructor that lets the exception be rebuilt when it is deserialized.
        /// </summary>
        protected SQLiteConnectionException(SerializationInfo info,
         StreamingContext context) : base(info, context) { }
    }
}
