/*
 * Discovery filter that accepts every printer except those DiscoveryUtilities classifies as card
 * printers.
 */
using Zebra.Sdk.Printer.Discovery.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    public class ZebraPrinterFilter : DiscoveredPrinterFilter
    {
        public bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter)
        {
            return !DiscoveryUtilities.IsCardPrinter(discoveredPrinter);
        }
    }
}
