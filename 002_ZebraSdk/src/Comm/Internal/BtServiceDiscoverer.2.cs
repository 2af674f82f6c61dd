/*
 * Looks up a Bluetooth device from its MAC address, lists its RFCOMM services, and reports each
 * service whose UUID matches the status or printing channel to a ServiceDiscoveryHandler. The
 * device is resolved once, synchronously, in the constructor. DoDiscovery then works on that
 * stored device: it requests access, queries the services, and calls DiscoveryFinished whatever
 * the outcome.
 */
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Discovery;
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace Zebra.Sdk.Comm.Internal
{
    internal class BtServiceDiscoverer
    {
        private BluetoothDevice device;

        private ServiceDiscoveryHandler serviceDiscoveryHandler;

        public BtServiceDiscoverer(string macAddress, ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            this.serviceDiscoveryHandler = serviceDiscoveryHandler;
            // Blocks on the async lookup through .Result, so construction waits for the device
            // query, and any exception from it surfaces here wrapped in an AggregateException.
            device = GetDevice(macAddress).Result;
        }

        private async Task<BluetoothDevice> GetDevice(string macAddress)
        {
            // Expects hex pairs separated by colons. Removing the colons leaves a plain hex
            // string, which base-16 Convert.ToUInt64 turns into the numeric address
            // FromBluetoothAddressAsync takes. Non-hex text throws FormatException.
            string formattedMacAddress = macAddress.Replace(":", "");
            ulong ulongMacAddress = Convert.ToUInt64(formattedMacAddress, 16);

            return await BluetoothDevice.FromBluetoothAddressAsync(ulongMacAddress);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions, so the
        /// handler learns of completion only through DiscoveryFinished in the finally block.
        /// </summary>
        public async void DoDiscovery()
        {
            try
            {
                await RequestDeviceAccess();

                // Uncached makes the device be queried again instead of returning previously
                // cached services.
                var result = await device.GetRfcommServicesAsync(BluetoothCacheMode.Uncached);
                if (result == null || result.Error != BluetoothError.Success)
                {
                    throw new DiscoveryException("Service discovery exception: " + result.Error);
                }

                foreach (var service in result.Services)
                {
                    // A UUID that matches neither channel maps to null and is skipped.
                    ConnectionChannel? channel = ServiceUUIDToChannel(service.ServiceId.Uuid);
                    if (channel != null)
                    {
                        serviceDiscoveryHandler.FoundService((ConnectionChannel)channel);
                    }
                }
            }
            finally
            {
                serviceDiscoveryHandler.DiscoveryFinished();
            }
        }

        private ConnectionChannel? ServiceUUIDToChannel(Guid guid)
        {
            if (guid.Equals(BluetoothUuids.STATUS_CHANNEL_ID))
            {
                return ConnectionChannel.DISCOVER_STATUS;
            }
            else if (guid.Equals(BluetoothUuids.PRINTING_CHANNEL_ID))
            {
                return ConnectionChannel.DISCOVER_PRINT;
            }

            return null;
        }

        private async Task RequestDeviceAccess()
        {
            var requestStatus = await device.RequestAccessAsync();
            if (requestStatus != DeviceAccessStatus.Allowed)
            {
                throw new DiscoveryException("Access denied: " + requestStatus);
            }
        }
    }
}
