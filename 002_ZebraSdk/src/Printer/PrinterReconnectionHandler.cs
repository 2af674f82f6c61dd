namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Told by a connection reestablisher when the printer is back after a restart.
    /// </summary>
    public interface PrinterReconnectionHandler
    {
        /// <summary>
        /// The printer answers again: <paramref name="printer"/> is reached over the new connection
        /// and runs <paramref name="firmwareVersion"/>.
        /// </summary>
        void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion);
    }
}
