using System;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Receives the printers a discoverer finds as they are found, then either
    /// <see cref="DiscoveryFinished"/> or <see cref="DiscoveryError"/> once.
    /// </summary>
    public interface DiscoveryHandler
    {
        /// <summary>
        /// A printer was found.
        /// </summary>
        void FoundPrinter(DiscoveredPrinter printer);

        /// <summary>
        /// Discovery has ended.
        /// </summary>
        void DiscoveryFinished();

        /// <summary>
        /// Discovery failed with <paramref name="message"/> and has ended.
        /// </summary>
        void DiscoveryError(String message);
    }
}
