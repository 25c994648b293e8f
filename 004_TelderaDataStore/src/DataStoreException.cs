using System;
using System.Runtime.Serialization;

namespace Teldera.DataStore
{
    /// <summary>
    /// The exception thrown when an operation of the persistence layer fails.
    /// </summary>
    [Serializable]
    public class DataStoreException : Exception
    {
        public DataStoreException()
        {
        }

        public DataStoreException(string message)
            : base(message)
        {
        }

        public DataStoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DataStoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
