using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb.Driver;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// Lists USB printers, either from installed print drivers on USB ports or from USB device
    /// enumeration; all methods are Windows only.
    /// </summary>
    public class UsbDiscoverer {

        /// <summary>
        /// Driver Name Tag.
        /// </summary>
        private const string DRIVER_NAME_TAG = "&&&DRIVERNAME:";

        /// <summary>
        /// Port Name Tag.
        /// </summary>
        private const string PORT_NAME_TAG = "&&&PORTNAMES:";

        /// <summary>
        /// Printer Name Tag.
        /// </summary>
        private const string PRINTER_NAME_TAG = "&&&PRINTERNAME:";

        /// <summary>
        /// Returns all Usb printers that have drivers installed.
        /// </summary>
        /// <returns>A list of Zebra printers store in DiscoveredPrinterDriver objects.</returns>
        public static List<DiscoveredPrinterDriver> GetZebraDriverPrinters() {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                try {
                    List<string> deviceNames = UsbDeviceDriver.GetZebraPrintersWithDriverAndPortNames();

                    List<DiscoveredPrinterDriver> discoveredPrinters = new List<DiscoveredPrinterDriver>();
                    foreach (string printer in deviceNames) {
                        DiscoveredPrinterDriver discoPrinter = CreateDiscoveredPrinterDriver(printer);
                        //Check if the printer is on a USB port before adding it.
                        if (PrinterIsOnUsbPort(discoPrinter)) {
                            discoveredPrinters.Add(discoPrinter);
                        }
                    }
                    return discoveredPrinters;
                } catch (Exception e) {
                    // Any failure, including a malformed driver entry, is rethrown as
                    // ConnectionException with the cause kept as the inner exception.
                    throw new ConnectionException(e.Message, e);
                }
            } else {
                throw new ConnectionException("Invalid OS");
            }
        }

        /// <summary>
        /// This function will return devices that have been detected by the Usb device classes.
        /// </summary>
        /// <returns>A list of printers stored in DiscoveredUsbPrinter type objects.</returns>
        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters() {

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                UsbUtils utils = new UsbUtils();
                List<DiscoveredUsbPrinter> discoveredPrinters = utils.EnumeratePrinters();
                return discoveredPrinters;
            } else {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }
        }

        /// <summary>
        /// This function will return devices that have been detected by the Usb device classes while applying filters. 
        /// </summary>
        /// <param name="discoveredPrinterFilter">A filter that can be used to affect the returned discovered printers.</param>
        /// <returns>A List of DiscoveredUsbPrinter objects that may be affected by the filter.</returns>
        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters(DiscoveredPrinterFilter discoveredPrinterFilter) {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                UsbUtils utils = new UsbUtils();
                return utils.EnumeratePrinters(discoveredPrinterFilter);
            } else {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }
        }


        /// <summary>
        /// Checks if the passed printer is a usb printer.
        /// </summary>
        /// <param name="discoPrinter">The discovered printer to check.</param>
        /// <returns>True, if printer is on usb port.</returns>
        private static bool PrinterIsOnUsbPort(DiscoveredPrinterDriver discoPrinter) {
            // Only the first port is checked, and any name containing "usb" in any case counts. A
            // printer with no ports throws ArgumentOutOfRangeException here.
            return discoPrinter.PortNames[0].ToLower().Contains("usb");
        }

        /// <summary>
        /// Creates a discovered printer and sets the discoSettings.
        /// </summary>
        /// <param name="printer">The title text of the printer.</param>
        /// <returns>A discovered printer.</returns>
        private static DiscoveredPrinterDriver CreateDiscoveredPrinterDriver(string printer) {
            // Each entry is expected to hold the tags in the order driver, ports, printer name.
            // For "&&&DRIVERNAME:D&&&PORTNAMES:USB001,USB002&&&PRINTERNAME:P" this gives driver
            // "D", ports USB001 and USB002, and printer "P". A missing or misordered tag makes
            // Substring throw.
            int driverNameBegin = printer.IndexOf(DRIVER_NAME_TAG) + DRIVER_NAME_TAG.Length;
            int driverNameEnd = printer.IndexOf(PORT_NAME_TAG);
            int portNameBegin = driverNameEnd + PORT_NAME_TAG.Length;
            int portNameEnd = printer.IndexOf(PRINTER_NAME_TAG);
            int printerNameBegin = portNameEnd + PRINTER_NAME_TAG.Length;

            string driverName = printer.Substring(driverNameBegin, driverNameEnd - driverNameBegin);
            string portNamesStr = printer.Substring(portNameBegin, portNameEnd - portNameBegin);
            string printerName = printer.Substring(printerNameBegin);
            // Empty entries are removed, so "USB001,,USB002," gives two ports, and an empty port
            // string gives an empty list.
            List<string> portNames = (from portName in portNamesStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries) select portName).ToList();
            return new DiscoveredPrinterDriver(printerName, driverName, portNames);
        }
    }
}
