using System;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Signals a failure to open, read from, write to or close a connection.
    /// </summary>
    public class ConnectionException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public ConnectionException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and the exception that caused it.
        /// </summary>
        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
