/*
 * Finds printers from a URL carrying a fixed protocol marker: the URL's variables give Bluetooth,
 * Wi-Fi and wired addresses, the Bluetooth one is looked up directly, and the network ones go to
 * network discovery through a wrapper handler that forwards only printers whose hardware address
 * is in that list. When no network address is given, DiscoveryFinished is raised right after the
 * Bluetooth check.
 */
using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Zebra.Sdk.Comm.Internal;

namespace Zebra.Sdk.Printer.Discovery
{
    /// <summary>
    /// Performs discovery by URL
    /// </summary>
    public class UrlPrinterDiscoverer
    {
        /// <summary>
        /// A URL value equal to this marks an interface as absent, and GetAddress then returns null
        /// for it.
        /// </summary>
        private static readonly string INTERFACE_NOT_PRESENT = "000000000000";

        private UrlPrinterDiscoverer()
        {
        }

        /// <summary>
        /// Receives a URL and discovery handler and returns a list of prioritized printers.
        /// The discovery handler receives printers as they're discovered.
        /// </summary>
        public static void FindPrinters(String url, DiscoveryHandler discoveryHandler)
        {
            BluetoothHelper bluetoothHelper = new BluetoothHelper();
            if (bluetoothHelper.IsWindows10())
            {
                String protocol = "zebra.com/apps/r/nfc?";
                // Only a substring test is made, so the marker may appear anywhere in the URL.
                if (!url.Contains(protocol))
                {
                    throw new DiscoveryException("Unsupported URL format");
                }

                ZebraUrlParser urlParser = new ZebraUrlParser();
                Dictionary<String, String> variables = urlParser.GetVariables(url);

                // These keys select the Bluetooth, Wi-Fi and wired address variables in the parsed
                // URL.
                String interfacesPriority = "mB";
                String wifiInterfaceId = "mW";
                String wiredInterfaceId = "mE";

                String btAddress = GetAddress(variables, interfacesPriority);
                String wifiAddress = GetAddress(variables, wifiInterfaceId);
                String wiredAddress = GetAddress(variables, wiredInterfaceId);

                // Test for presence of BT device
                if (btAddress != null)
                {
                    // The raw Bluetooth value is formatted as a MAC address and converted to a
                    // number for the device lookup; a null device means nothing is reported and
                    // discovery moves on.
                    String macAddress = bluetoothHelper.FormatMacAddress(btAddress);
                    BluetoothDevice btDevice = BluetoothDeviceHelper.GetBluetoothDevice(bluetoothHelper.ConvertMacAddressToUlong(macAddress));
                    if (btDevice != null)
                    {
                        String deviceMacAddress = BluetoothDeviceHelper.GetMacAddressFromDevice(btDevice);
                        discoveryHandler.FoundPrinter(new DiscoveredPrinterBluetooth(deviceMacAddress, btDevice.Name));
                    }
                }

                // Gather all interfaces to be scanned simultaneously using network discovery
                List<String> addressList = new List<String>();
                if (wifiAddress != null)
                {
                    addressList.Add(wifiAddress);
                }
                if (wiredAddress != null)
                {
                    addressList.Add(wiredAddress);
                }

                // With no network address, DiscoveryFinished fires here; otherwise it is forwarded
                // from network discovery by the wrapper handler.
                if (addressList.Count > 0)
                {
                    NetworkDiscoveryHandler networkDiscoveryHandler = new NetworkDiscoveryHandler(discoveryHandler, addressList);
                    NetworkDiscoverer.FindPrinters(networkDiscoveryHandler);
                }
                else
                {
                    discoveryHandler.DiscoveryFinished();
                }
            }
            else
            {
                throw new DiscoveryException("Operating system not supported for URL discovery");
            }
        }

        /// <summary>
        /// Returns null when the key is missing or holds the absent marker, otherwise the value
        /// upper-cased so it matches the upper-cased hardware addresses in the network filter.
        /// </summary>
        private static String GetAddress(Dictionary<string, string> variables, string key)
        {
            String address = null;
            if (variables.ContainsKey(key))
            {
                String temp = variables[key];
                if (!temp.Equals(INTERFACE_NOT_PRESENT))
                {
                    address = temp.ToUpper();
                }
            }
            return address;
        }

        private class NetworkDiscoveryHandler : DiscoveryHandler
        {
            private DiscoveryHandler handler;
            private List<String> addressList;

            public NetworkDiscoveryHandler(DiscoveryHandler handler, List<String> addressList)
            {
                this.handler = handler;
                this.addressList = addressList;
            }

            public void DiscoveryError(String message)
            {
                handler.DiscoveryError(message);
            }

            public void DiscoveryFinished()
            {
                handler.DiscoveryFinished();
            }

            public void FoundPrinter(DiscoveredPrinter printer)
            {
                // The discovered hardware address is normalised to match GetAddress output, e.g.
                // 00:07:4d:ab:cd:ef becomes 00074DABCDEF; printers not in the list are dropped
                // silently.
                if (addressList.Contains(printer.DiscoveryDataMap["HARDWARE_ADDRESS"].Replace(":", "").ToUpper()))
                {
                    handler.FoundPrinter(printer);
                }
            }
        }
    }
}
