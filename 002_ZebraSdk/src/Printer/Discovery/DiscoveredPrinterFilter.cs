namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Decides for each discovered printer whether a discoverer reports it.
    /// </summary>
    public interface DiscoveredPrinterFilter
    {
        /// <summary>
        /// True when <paramref name="discoveredPrinter"/> is to be reported.
        /// </summary>
        bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter);
    }
}
