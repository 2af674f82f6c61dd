using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Printer.Discovery.Internal;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// Discovery utility class that discovers printers using a zebra url containing printer interface
    /// information.
    /// </summary>
    public class UrlPrinterDiscoverer {
        // Defines what an empty interface value within the Zebra Url looks like.
        // Sometimes the address rule gives us this '000000000000' value.
        private static readonly string INTERFACE_NOT_PRESENT = "000000000000";

        /// <summary>
        /// Private constructor so consumers cannot instantiate.
        /// </summary>
        private UrlPrinterDiscoverer() {
        }

        /// <summary>
        /// Starts discovery
        /// </summary>
        /// <param name="url">Url with printer interface data in url encoded format</param>
        /// <param name="discoveryHandler">Handler to accept as printers are discovered.</param>
        public static void FindPrinters(string url, Zebra.Sdk.Printer.Discovery.DiscoveryHandler discoveryHandler) {
            BluetoothHelper btHelper = new BluetoothHelper();
            if (btHelper.IsWindows10()) {
                // The URL must contain this text anywhere, not just at the start, before its query
                // variables are parsed.
                string urlPrefix = "printers.example/apps/r/nfc?";
                // A null url throws NullReferenceException here rather than DiscoveryException.
                if (!url.Contains(urlPrefix)) {
                    throw new DiscoveryException("Unsupported URL format");
                }

                ZebraUrlParser urlParser = new ZebraUrlParser();
                Dictionary<string, string> discoTags = urlParser.GetVariables(url);

                string keyBluetoothAddr = "mB";
                string keyWifiAddr = "mW";
                string keyEthernetAddr = "mE";

                string bluetoothAddress = GetAddress(discoTags, keyBluetoothAddr);
                string wifiAddress = GetAddress(discoTags, keyWifiAddr);
                string ethernetAddress = GetAddress(discoTags, keyEthernetAddr);

                // The Bluetooth printer is looked up by address and reported directly, without
                // running a Bluetooth discovery or calling DiscoveryFinished for it.
                if (bluetoothAddress != null) {
                    string dmBtAddr = btHelper.FormatMacAddress(bluetoothAddress);
                    BluetoothDevice btDevice = BluetoothDeviceHelper.GetBluetoothDevice(btHelper.ConvertMacAddressToUlong(dmBtAddr));

                    if (btDevice != null) {
                        string foundPrinterBtAddr = BluetoothDeviceHelper.GetMacAddressFromDevice(btDevice);
                        discoveryHandler.FoundPrinter(new DiscoveredPrinterBluetooth(foundPrinterBtAddr, btDevice.Name));
                    }
                }

                // Network addresses are upper-cased MACs with no separators, matching how
                // NetworkDiscoveryHandler normalises the addresses it finds.
                List<string> addrList = new List<string>();

                if (wifiAddress != null) {
                    addrList.Add(wifiAddress);
                }
                if (ethernetAddress != null) {
                    addrList.Add(ethernetAddress);
                }

                if (addrList.Count > 0) {
                    NetworkDiscoveryHandler nwDiscoHandler = new NetworkDiscoveryHandler(discoveryHandler, addrList);
                    // Network discovery then reports only the printers whose hardware address is
                    // in this list, and its DiscoveryFinished ends the whole search.
                    NetworkDiscoverer.FindPrinters(nwDiscoHandler);
                } else {
                    // With no network addresses, finishing is reported right away even when a
                    // Bluetooth printer was just found.
                    discoveryHandler.DiscoveryFinished();
                }
            } else {
                throw new DiscoveryException("Operating system not supported for URL discovery");
            }
        }

        /// <summary>
        /// Gets present address value or returns null if one is not present (value is 000000000000).
        /// </summary>
        /// <param name="variables">Dictionary containing interface address values</param>
        /// <param name="key">Name of the interface address value to get</param>
        /// <returns></returns>
        private static string GetAddress(Dictionary<string, string> variables, string key) {
            string retAddr = null;
            if (variables.ContainsKey(key)) {
                string addr = variables[key];
                // An all-zero value marks an interface the printer lacks, so it is treated the
                // same as a missing key.
                if (!addr.Equals(INTERFACE_NOT_PRESENT)) {
                    retAddr = addr.ToUpper();
                }
            }
            return retAddr;
        }

        /// <summary>
        /// Discovery handler that wraps a wifi/network discovery handler and responds to printers
        /// with situationally discovery of only expected printers.
        /// </summary>
        private class NetworkDiscoveryHandler : DiscoveryHandler {
            private DiscoveryHandler handler;
            private List<string> addressList;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="handler">Wrapped handler to respond to</param>
            /// <param name="addressList">List of wifi/network addresses to look for</param>
            public NetworkDiscoveryHandler(DiscoveryHandler handler, List<string> addressList) {
                this.handler = handler;
                this.addressList = addressList;
            }

            public void DiscoveryError(string message) {
                this.handler.DiscoveryError(message);
            }

            public void DiscoveryFinished() {
                this.handler.DiscoveryFinished();
            }

            public void FoundPrinter(DiscoveredPrinter printer) {
                // Normalises a found address such as "ac:3f:a4:01:02:03" to "AC3FA4010203" for
                // comparison with the tag values. Throws KeyNotFoundException if the printer
                // reports no HARDWARE_ADDRESS.
                string hardwareAddress = printer.DiscoveryDataMap["HARDWARE_ADDRESS"].Replace(":", "").ToUpper();
                if (this.addressList.Contains(hardwareAddress)) {
                    this.handler.FoundPrinter(printer);
                }
            }
        }
    }
}
