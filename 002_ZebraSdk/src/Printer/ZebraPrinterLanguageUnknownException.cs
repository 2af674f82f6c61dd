using System;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Signals that the control language of a printer could not be found.
    /// </summary>
    public class ZebraPrinterLanguageUnknownException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        public ZebraPrinterLanguageUnknownException(string message) : base(message)
        {
        }
    }
}
