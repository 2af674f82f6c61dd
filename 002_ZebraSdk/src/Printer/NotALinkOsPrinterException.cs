using System;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Signals that an operation needs a Link-OS printer and the printer is not one.
    /// </summary>
    public class NotALinkOsPrinterException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public NotALinkOsPrinterException() : base("This operation requires a Link-OS printer.")
        {
        }
    }
}
