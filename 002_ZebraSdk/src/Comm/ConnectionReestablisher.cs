namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Reconnects to a device once it comes back after a restart.
    /// </summary>
    public interface ConnectionReestablisher
    {
        /// <summary>
        /// Waits for the printer to come back and tells <paramref name="handler"/> about it.
        /// </summary>
        void ReestablishConnection(Zebra.Sdk.Printer.PrinterReconnectionHandler handler);
    }
}
