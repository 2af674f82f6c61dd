/*
 * Discovery contracts: a handler receives each found channel and a finish signal, and a filter
 * accepts Bluetooth devices.
 */
using System.Net.NetworkInformation;

using Windows.Devices.Bluetooth;
using Windows.Foundation.Collections;

using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    public interface ServiceDiscoveryHandler
    {
        void FoundService(ConnectionChannel channel);

        void DiscoveryFinished();
    }

    public interface DeviceFilter
    {
        bool ShouldAddPrinter(BluetoothDevice device);
    }
}
