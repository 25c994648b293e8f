/*
 * Defines the exception for failed inter-process communication, with the standard message,
 * inner-exception and serialization constructors.
 */
namespace Teldera.IPC
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when inter process communication fails.
    /// </summary>
    [Serializable]
    public class IPCException : Exception
    {
        public IPCException(string message)
            : base(message)
        {
        }

        public IPCException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Together with [Serializable], lets the exception be rebuilt from SerializationInfo when
        /// it is serialized.
        /// </summary>
        protected IPCException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
