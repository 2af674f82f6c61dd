namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// Reconnects to a device once it comes back after a restart.
    /// </summary>
    /// <remarks>
    /// <c>ReestablishConnection(PrinterReconnectionHandler)</c>, which the reestablishers implement,
    /// joins this interface with the printer layer that defines its handler.
    /// </remarks>
    public interface ConnectionReestablisher
    {
    }
}
