using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Zebra.Sdk.Printer.Discovery;

#nullable enable

namespace Zebra.Sdk.Comm.Internal {
    /// <summary>
    /// Discovers the RFCOMM services offered by a Bluetooth printer.
    /// </summary>
    internal class BtServiceDiscoverer
    {
        BluetoothDevice device;
        ServiceDiscoveryHandler serviceDiscoveryHandler;

        public BtServiceDiscoverer(String macAddress, ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            this.serviceDiscoveryHandler = serviceDiscoveryHandler;
            // The constructor blocks on the async lookup, so construction waits until the
            // Bluetooth device has been resolved or the lookup has thrown.
            device = GetDevice(macAddress).Result;
        }

        async Task<BluetoothDevice> GetDevice(String macAddress)
        {
            // First, we need to take off the colons (:) or whatever character because we need to convert it to a long
            String trimmedAddress = macAddress.Replace(":", "");

            // Now, it needs to be a 64-bit (8-byte) long for the BluetoothDevice.FromBluetoothAddress method to accept it as an arg
            ulong longAddress = Convert.ToUInt64(trimmedAddress, 16);

            // Finally, we will get to obtain the device, and return it from this method.
            return await BluetoothDevice.FromBluetoothAddressAsync(longAddress);
        }

        /// <summary>
        /// Performs the actual service discovery, and calls the serviceDiscoveryHandler depending on what bluetooth service is found
        /// </summary>
        public async void DoDiscovery()
        {
            // The finally block always reports DiscoveryFinished, so the handler is told that
            // discovery has ended on success, on denied access and on a failed service query
            // alike.
            try
            {
                await RequestDeviceAccess();

                // Uncached mode asks the device itself for its services rather than reusing a list
                // the system saved earlier.
                RfcommDeviceServicesResult servicesResult = await device.GetRfcommServicesAsync(BluetoothCacheMode.Uncached);

                if (servicesResult != null && servicesResult.Error == BluetoothError.Success)
                {
                    foreach (RfcommDeviceService service in servicesResult.Services)
                    {
                        // Services whose UUID is neither the status nor the printing channel are
                        // skipped without any report.
                        ConnectionChannel? connectionChannel = ServiceUUIDToChannel(service.ServiceId.Uuid);
                        if (connectionChannel.HasValue)
                        {
                            serviceDiscoveryHandler.FoundService(connectionChannel.Value);
                        }
                    }
                }
                else
                {
                    throw new DiscoveryException("Service discovery exception: " + servicesResult.Error);
                }
            }
            finally
            {
                serviceDiscoveryHandler.DiscoveryFinished();
            }
        }

        /// <summary>
        /// Maps a service UUID to a channel and returns null for any UUID this toolkit does not
        /// use.
        /// </summary>
        private ConnectionChannel? ServiceUUIDToChannel(Guid guid)
        {
            if (guid.Equals(BluetoothUuids.STATUS_CHANNEL_ID))
            {
                return ConnectionChannel.Status;
            }

            if (guid.Equals(BluetoothUuids.PRINTING_CHANNEL_ID))
            {
                return ConnectionChannel.Printing;
            }

            return null;
        }

        /// <summary>
        /// Requests access to the RFCOMM service.
        /// </summary>
        /// <returns>A task that represents the work queued.</returns>
        /// <exception cref="DiscoveryException">when access is not allowed.</exception>
        private async Task RequestDeviceAccess()
        {
            // Access is checked before the services are queried, and any status other than Allowed
            // ends discovery with a DiscoveryException.
            DeviceAccessStatus access = await device.RequestAccessAsync();
            if (access != DeviceAccessStatus.Allowed)
            {
                throw new DiscoveryException("Access denied: " + access.ToString());
            }
        }
    }
}
