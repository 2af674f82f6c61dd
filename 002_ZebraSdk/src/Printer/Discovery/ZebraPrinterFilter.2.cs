using Zebra.Sdk.Printer.Discovery.Internal;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// This DiscoveredPrinterFilter is a filter that excludes card printers from being returned when looking for printers.
    /// </summary>
    public class ZebraPrinterFilter : DiscoveredPrinterFilter {
        /// <summary>
        /// <inheritdoc cref="DiscoveredPrinterFilter.ShouldAddPrinter(DiscoveredPrinter)"/>
        /// </summary>
        /// <param name="discoveredPrinter"><inheritdoc cref="DiscoveredPrinterFilter.ShouldAddPrinter(DiscoveredPrinter)"/></param>
        /// <returns><inheritdoc cref="DiscoveredPrinterFilter.ShouldAddPrinter(DiscoveredPrinter)"/></returns>
        public bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter) {
            // Everything except card printers is kept; a printer with no MODEL is never treated as
            // a card printer.
            return !DiscoveryUtilities.IsCardPrinter(discoveredPrinter);
        }
    }
}
