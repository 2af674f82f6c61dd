using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// Bluetooth printer discoverer.  The search for printer responses is split across two diffrent threads.  In the first thread,
    /// the <see cref="BluetoothDiscoverer"/> triggers a discovery with the specified device filter.  In the second thread
    /// any printer responses are sent to the <paramref name="discoveryHandler"/>.  Because of this individual printer 
    /// discovery notification maybe be received after the discovery has finished.
    /// </summary>
    public class BluetoothDiscoverer  {
        private DiscoveryHandler discoveryHandler;
        private DeviceFilter deviceFilter;
        /// <summary>
        /// Bluetooth class-of-device raw value passed to BluetoothClassOfDevice.FromRawValue to
        /// build the watcher selector; only devices reporting this class are enumerated.
        /// </summary>
        private const uint BLUETOOTH_PRINTER_CLASS = 1664u;

        /// <summary>
        /// Private constructor for creating instances of <see cref="BluetoothDiscoverer"/>.
        /// </summary>
        /// <param name="discoveryHandler">Parses messages to find printers</param>
        /// <param name="deviceFilter">Filters messages to determine whether discoveryHandler should parse it.</param>
        private BluetoothDiscoverer(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter)
        {
            this.discoveryHandler = discoveryHandler;
            this.deviceFilter = deviceFilter;
        }

        /// <summary>
        /// Start a discovery session for finding Bluetooth Zebra printers using the default timeout.
        /// </summary>
        /// <param name="discoveryHandler">The handler that will parse discovery responses</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler) {
            // A timeout of -1 is passed to Task.Delay, which treats it as an infinite wait, so the
            // watcher is stopped only by enumeration finishing or a radio error.
            FindPrinters(discoveryHandler, new DeviceFilterImpl(), -1);
        }

        /// <summary>
        /// Start a discovery session to find Zebra printers using the specified timeout.
        /// </summary>
        /// <param name="discoveryHandler">The handler that will parse discovery responses</param>
        /// <param name="waitForResponsesTimeout">The time to search for printer responses</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, int waitForResponsesTimeout) {
            FindPrinters(discoveryHandler, new DeviceFilterImpl(), waitForResponsesTimeout);
        }

        /// <summary>
        /// Start a discovery session to find Zebra printers using the default timeout.
        /// </summary>
        /// <param name="discoveryHandler">The handler that will parse discovery responses</param>
        /// <param name="deviceFilter">A filter determining which devices to return during discovery</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter) {
            FindPrinters(discoveryHandler, deviceFilter, -1);
        }

        /// <summary>
        /// Start a discovery session to find Zebra printers using the specified timeout.
        /// </summary>
        /// <param name="discoveryHandler">The handler that will parse discovery responses</param>
        /// <param name="deviceFilter">A filter determining which devices to return during discovery</param>
        /// <param name="waitForResponsesTimeout">The time to search for printer responses</param>
        public static void FindPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter, int waitForResponsesTimeout) {
            // Bluetooth discovery needs the Windows Runtime device APIs, so other Windows versions
            // fail here with a ConnectionException instead of reporting through the handler.
            if (new BluetoothHelper().IsWindows10()) {
                GetBluetoothPrinters(discoveryHandler, deviceFilter, waitForResponsesTimeout);
            } else {
                throw new ConnectionException("Operating system not supported for Bluetooth discovery");
            }
        }

        /// <summary>
        /// Perform a service discovery for a given bluetooth address
        /// </summary>
        /// <param name="macAddress">The address of the device to find services for</param>
        /// <param name="serviceDiscoveryHandler">The handler that will process the discovered services</param>
        public static void FindServices(string macAddress, ServiceDiscoveryHandler serviceDiscoveryHandler)
        {
            BtServiceDiscoverer btServiceDiscoverer = new BtServiceDiscoverer(new BluetoothHelper().FormatMacAddress(macAddress), serviceDiscoveryHandler);
            btServiceDiscoverer.DoDiscovery();
        }

        /// <summary>
        /// Declared async void, so FindPrinters returns before the radio lookup finishes and any
        /// exception thrown after the first await is not seen by the caller; results and errors
        /// arrive only through the handler.
        /// </summary>
        private static async void GetBluetoothPrinters(DiscoveryHandler discoveryHandler, DeviceFilter deviceFilter, int waitForResponsesTimeout) {
            DeviceInformation btRadioInfo = await BluetoothRadioHelper.GetRadioInfo();
            // With no radio, DiscoveryError is the only callback; DiscoveryFinished is never
            // raised in this case.
            if (btRadioInfo == null) {
                discoveryHandler.DiscoveryError("No bluetooth radio found");
            } else {
                new BluetoothDiscoverer(discoveryHandler, deviceFilter).DoBluetoothDisco(waitForResponsesTimeout);
            }
        }

        private void DoBluetoothDisco(int waitForResponsesTimeout) {
            // Tracks MAC addresses already reported so a device seen twice by the watcher reaches
            // the handler once. The list is not locked, so it relies on Added callbacks not
            // overlapping.
            List<string> foundDevices = new List<string>();
            string deviceSelector = BluetoothDevice.GetDeviceSelectorFromClassOfDevice(BluetoothClassOfDevice.FromRawValue(BLUETOOTH_PRINTER_CLASS));
            DeviceWatcher btDevWatcher = DeviceInformation.CreateWatcher(deviceSelector);
            CancellationTokenSource cancellationToken = new CancellationTokenSource();

            // Runs on a watcher callback thread, so FoundPrinter can be called after
            // DiscoveryFinished has already fired.
            btDevWatcher.Added += (devWatcher, devInfo) => {
                IAsyncOperation<BluetoothDevice> btDeviceOperation = BluetoothDevice.FromIdAsync(devInfo.Id);
                // Blocks this callback by polling every 100 ms until the lookup completes or
                // fails; a Canceled status would never leave the loop.
                while (btDeviceOperation.Status != AsyncStatus.Error && btDeviceOperation.Status != AsyncStatus.Completed) {
                    Sleeper.Sleep(100);
                }

                try {
                    // GetResults throws when the operation ended in Error; that is handled by the
                    // catch below.
                    using (BluetoothDevice btDevice = btDeviceOperation.GetResults()) {
                        string macAddress = BluetoothDeviceHelper.GetMacAddressFromDevice(btDevice);
                        if (!foundDevices.Contains(macAddress)) {
                            // A null filter rejects every device, so nothing is reported; the
                            // public overloads without a filter pass DeviceFilterImpl, which
                            // accepts all.
                            if (deviceFilter != null && deviceFilter.ShouldAddPrinter(btDevice)) {
                                discoveryHandler.FoundPrinter(new DiscoveredPrinterBluetooth(macAddress, btDevice.Name));
                                // Added only after a successful report, so a device the filter
                                // rejects is checked again if it shows up again.
                                foundDevices.Add(macAddress);
                            }
                        }
                    }
                } catch (Exception e) {
                    // Only the device-not-ready HResult, taken to mean the radio is off, stops
                    // discovery; any other failure drops just this one device silently.
                    if (e.HResult == (int)BluetoothDeviceHelper.DEVICE_NOT_READY) {
                        // Cancelling first keeps the pending timeout continuation from calling
                        // Stop on an already stopped watcher.
                        cancellationToken.Cancel();
                        btDevWatcher.Stop();
                        discoveryHandler.DiscoveryError("Bluetooth radio is currently disabled");
                    }
                }
            };

            btDevWatcher.EnumerationCompleted += (devWatcher, objArgs) => {
                discoveryHandler.DiscoveryFinished();
                // Enumeration completing cancels the timeout continuation and stops the watcher.
                cancellationToken.Cancel();
                btDevWatcher.Stop();
            };

            // Set up before Start so the timeout is armed even if enumeration ends at once; the
            // continuation runs only if the token has not been cancelled, and then finishes the
            // discovery, since a stopped watcher raises no EnumerationCompleted.
            Task.Delay(waitForResponsesTimeout).ContinueWith((_task) => { btDevWatcher.Stop(); discoveryHandler.DiscoveryFinished(); }, cancellationToken.Token);
            btDevWatcher.Start();
            Debug.WriteLine("BluetoothDiscoverer - StartDiscovery");
        }

        /// <summary>
        /// Default filter used when the caller supplies none; accepts every device of the printer
        /// class.
        /// </summary>
        private class DeviceFilterImpl : DeviceFilter
        {
            public bool ShouldAddPrinter(BluetoothDevice device)
            {
                return true;
            }
        }
    }
}
