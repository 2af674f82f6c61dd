using System;

namespace Zebra.Sdk.Device
{
    /// <summary>
    /// Signals a value that a device operation cannot use.
    /// </summary>
    public class ZebraIllegalArgumentException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public ZebraIllegalArgumentException(string message) : base(message)
        {
        }
    }
}
