using System;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Signals that discovery could not be started or carried out.
    /// </summary>
    public class DiscoveryException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public DiscoveryException(String message) : base(message)
        {
        }
    }
}
