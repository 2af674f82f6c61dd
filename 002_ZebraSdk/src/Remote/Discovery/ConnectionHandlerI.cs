/*
 * Notifies a handler when a discovered printer connects or disconnects, and lets the handler be
 * removed.
 */
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Settings;

namespace Zebra.Sdk.Remote.Discovery
{
    public interface ConnectionHandlerI
    {
        void ConnectionEstablished(DiscoveredPrinter printer);

        void ConnectionRemoved(DiscoveredPrinter printer);

        void RemoveConnectionHandler();
    }

}
