using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Finds Bluetooth printers through a WinRT DeviceWatcher. Results, errors and completion reach
    /// the caller only through the DiscoveryHandler callbacks.
    /// </summary>
    public class BluetoothDiscoverer
    {
        private DiscoveryHandler discoveryHandler;
        private DeviceFilter deviceFilter;
        /// <summary>
        /// Raw class-of-device value used to build the watcher selector, so only devices
        /// advertising this class are enumerated.
        /// </summary>
        private const uint BLUETOOTH_PRINTER_CLASS = 0x0680;

        private BluetoothDiscoverer(DiscoveryHandler discoveryHandler,
            DeviceFilter deviceFilter)
        {
            this.discoveryHandler = discoveryHandler;
            this.deviceFilter = deviceFilter;
        }

        /// <summary>
        /// Discovers printers using a discovery handler and no device filter.
        /// </summary>
        /// <param name="discoveryHandler"> The discovery handler to process discovery results.</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler)
        {
            // -1 is passed as the timeout. Task.Delay treats -1 as infinite, so discovery then
            // ends only on EnumerationCompleted or a disabled radio.
            FindPrinters(discoveryHandler, new DeviceFilterImpl(), -1);
        }

        /// <summary>Discovers printers using a discovery handler and no device filter with timeout.</summary>
        /// <param name="discoveryHandler">The discovery handler to process discovery results.</param>
        /// <param name="waitForResponsesTimeout">Bluetooth "discoveryFinished" event timeout.</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, int waitForResponsesTimeout)
        {
            FindPrinters(discoveryHandler, new DeviceFilterImpl(), waitForResponsesTimeout);
        }

        /// <summary>
        /// Discovers printers using a discovery handler and a device filter.
        /// </summary>
        /// <param name="discoveryHandler"> The discovery handler to process discovery results.</param>
        /// <param name="deviceFilter"> The device filter used to determine which Bluetooth devices are supported printers.</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter)
        {
            FindPrinters(discoveryHandler, deviceFilter, -1);
        }

        /// <summary>
        /// Discovers printers using a discovery handler and a device filter with timeout.
        /// </summary>
        /// <param name="discoveryHandler"> The discovery handler to process discovery results.</param>
        /// <param name="deviceFilter"> The device filter used to determine which Bluetooth devices are supported printers.</param>
        /// <param name="waitForResponsesTimeout">Bluetooth "discoveryFinished" event timeout.</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter, int waitForResponsesTimeout)
        {
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            // The OS check runs synchronously, so its ConnectionException reaches the caller. The
            // rest runs asynchronously, and FindPrinters returns before any printer is reported.
            if (bluetoothHelper.IsWindows10())
            {
                GetBluetoothPrinters(discoveryHandler, deviceFilter, waitForResponsesTimeout);
            }
            else
            {
                throw new ConnectionException("Operating system not supported for Bluetooth discovery");
            }
        }

        /// <summary>
        /// Returns services supported by a particular Bluetooth printer.
        /// The service discovery handler will receive service discovery progress events as each service is discovered.
        /// This may take a while as it is a blocking call. It is also not recommended for Windows 10 Bluetooth printing because the
        /// print channel is defined always be RFCOMM_CHANNEL_INSECURE
        /// </summary>
        /// <param name="macAddress"> The Bluetooth address of the printer.</param>
        /// <param name="serviceDiscoveryHandler"> The service discovery handler to invoke as each service is discovered.</param>
        public static void FindServices(String macAddress, ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            BtServiceDiscoverer serviceDiscoverer = new BtServiceDiscoverer(new
              BluetoothHelper().FormatMacAddress(macAddress), serviceDiscoveryHandler);
            serviceDiscoverer.DoDiscovery();
        }

        private static async void GetBluetoothPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter, int waitForResponsesTimeout)
        {
            // A missing radio is reported through DiscoveryError, and DiscoveryFinished is not
            // called on that path.
            DeviceInformation radio = await BluetoothRadioHelper.GetRadioInfo();
            if (radio == null)
            {
                discoveryHandler.DiscoveryError("No bluetooth radio found");
            }
            else
            {
                new BluetoothDiscoverer(discoveryHandler, deviceFilter).DoBluetoothDisco(waitForResponsesTimeout);
            }
        }

        private void DoBluetoothDisco(int waitForResponsesTimeout)
        {
            // Keeps each MAC address reported at most once for this discovery run.
            List<string> foundDevices = new List<string>();

            string btSelector = BluetoothDevice.GetDeviceSelectorFromClassOfDevice(BluetoothClassOfDevice.FromRawValue(BLUETOOTH_PRINTER_CLASS));
            DeviceWatcher btDevWatcher = DeviceInformation.CreateWatcher(btSelector);

            var cancellationToken = new CancellationTokenSource();
            btDevWatcher.Added += (devWatcher, devInfo) =>
            {
                var bluetoothDeviceOperation = BluetoothDevice.FromIdAsync(devInfo.Id);

                // Polls every 100 ms until the lookup completes or fails. When Status is Error,
                // GetResults below throws and control lands in the catch.
                while (bluetoothDeviceOperation.Status != AsyncStatus.Completed &&
                        bluetoothDeviceOperation.Status != AsyncStatus.Error)
                {
                    // Provide some time for the thread to actually execute BluetoothDevice.FromIdAsync(devInfo.Id).
                    // It usually finishes immediately but needs some time.
                    Sleeper.Sleep(100);
                }

                try
                {
                    using var device = bluetoothDeviceOperation.GetResults();
                    String foundDeviceMacAddress = BluetoothDeviceHelper.GetMacAddressFromDevice(device);

                    // Only accepted devices are recorded, so a device the filter rejects is asked
                    // about again if it is reported again. A null filter means nothing is
                    // reported.
                    if (!foundDevices.Contains(foundDeviceMacAddress))
                    {
                        if (deviceFilter != null && deviceFilter.ShouldAddPrinter(device))
                        {
                            discoveryHandler.FoundPrinter(new DiscoveredPrinterBluetooth(foundDeviceMacAddress, device.Name));
                            foundDevices.Add(foundDeviceMacAddress);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the not-ready HRESULT stops discovery, and any other failure skips just
                    // this device. Cancelling first keeps the timeout continuation from also
                    // firing.
                    if (e.HResult == (int)BluetoothDeviceHelper.DEVICE_NOT_READY)
                    {
                        cancellationToken.Cancel();
                        btDevWatcher.Stop();
                        discoveryHandler.DiscoveryError("Bluetooth radio is currently disabled");
                    }
                }
            };

            btDevWatcher.EnumerationCompleted += (devWatcher, objArgs) =>
            {
                discoveryHandler.DiscoveryFinished();
                // Cancelling keeps the timeout continuation from calling DiscoveryFinished a
                // second time, unless it has already started.
                cancellationToken.Cancel();
                btDevWatcher.Stop();
            };

            // Stops the watcher and finishes discovery when enumeration takes longer than
            // waitForResponsesTimeout milliseconds.
            Task.Delay(waitForResponsesTimeout).ContinueWith((t) => {
                btDevWatcher.Stop();
                discoveryHandler.DiscoveryFinished();
            }, cancellationToken.Token);

            // Handlers are attached before Start, so no Added or EnumerationCompleted event is
            // raised without them.
            btDevWatcher.Start();
        }

        class DeviceFilterImpl : DeviceFilter
        {
            public bool ShouldAddPrinter(BluetoothDevice device)
            {
                return true;
            }
        }
    }
}
