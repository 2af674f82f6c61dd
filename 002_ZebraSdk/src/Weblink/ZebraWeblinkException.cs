using System;

namespace Zebra.Sdk.Weblink
{
    /// <summary>
    /// Signals that the weblink address could not be configured.
    /// </summary>
    public class ZebraWeblinkException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public ZebraWeblinkException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates the exception with a message and the exception that caused it.
        /// </summary>
        public ZebraWeblinkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
