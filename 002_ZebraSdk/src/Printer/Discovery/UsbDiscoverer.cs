/*
 * Lists Zebra printers on Windows, either as driver-installed printers or through USB enumeration,
 * and throws ConnectionException on other systems. Driver entries arrive as tagged strings that
 * CreateDiscoveredPrinterDriver splits into driver, port and printer names. Only entries whose
 * first port name contains "usb" are returned. Any exception while fetching or parsing becomes a
 * ConnectionException with the same message.
 */
using System.Runtime.InteropServices;

namespace Zebra.Sdk.Printer.Discovery
{
    public class UsbDiscoverer
    {
        public UsbDiscoverer()
        {
        }

        /// <summary>
        /// Each driver string carries these three tags in this order, each followed by its value.
        /// </summary>
        private const string DRIVER_NAME_TAG = "&&&DRIVERNAME:";
        private const string PORT_NAME_TAG = "&&&PORTNAMES:";
        private const string PRINTER_NAME_TAG = "&&&PRINTERNAME:";

        /// <summary>
        /// A malformed entry throws inside the loop and the catch wraps it, so one bad entry fails
        /// the whole call instead of being skipped.
        /// </summary>
        public static List<DiscoveredPrinterDriver> GetZebraDriverPrinters()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                try
                {
                    List<string> zebraDriversWithPorts = Comm.Usb.Driver.UsbDeviceDriver.GetZebraPrintersWithDriverAndPortNames();
                    List<DiscoveredPrinterDriver> allDriverPrinters = new();

                    foreach (string driver in zebraDriversWithPorts)
                    {
                        DiscoveredPrinterDriver printer = CreateDiscoveredPrinterDriver(driver);
                        if (PrinterIsOnUsbPort(printer))
                        {
                            allDriverPrinters.Add(printer);
                        }
                    }
                    return allDriverPrinters;
                }
                catch (Exception e)
                {
                    throw new Comm.ConnectionException(e.Message, e);
                }
            }
            else
            {
                throw new Comm.ConnectionException("Invalid OS");
            }
        }

        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new Comm.Internal.UsbUtils().EnumeratePrinters()
                : throw new Comm.ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
        }

        public static List<DiscoveredUsbPrinter> GetZebraUsbPrinters(DiscoveredPrinterFilter discoveredPrinterFilter)
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? new Comm.Internal.UsbUtils().EnumeratePrinters(discoveredPrinterFilter)
                : throw new Comm.ConnectionException($"Unsupported OS '{RuntimeInformation.OSDescription}'");
        }

        /// <summary>
        /// Only the first port is checked, case-insensitively: "USB001" passes and "LPT1" does not.
        /// </summary>
        private static bool PrinterIsOnUsbPort(DiscoveredPrinterDriver discoPrinter)
        {
            return discoPrinter.PortNames[0].ToLower().Contains("usb");
        }

        /// <summary>
        /// "&amp;&amp;&amp;DRIVERNAME:Drv&amp;&amp;&amp;PORTNAMES:USB001,LPT1&amp;&amp;&amp;PRINTERNAME:P1"
        /// yields driver "Drv", ports USB001 and LPT1, and name "P1". A missing port or
        /// printer-name tag makes IndexOf return -1 and Substring throw, and empty items between
        /// commas are dropped.
        /// </summary>
        private static DiscoveredPrinterDriver CreateDiscoveredPrinterDriver(string printer)
        {
            int driverIndex = printer.IndexOf(DRIVER_NAME_TAG) + DRIVER_NAME_TAG.Length;

            int portsIndex = printer.IndexOf(PORT_NAME_TAG);
            int portsIndexIndex = portsIndex + PORT_NAME_TAG.Length;

            int printerIndex = printer.IndexOf(PRINTER_NAME_TAG);
            int printerIndexIndex = printerIndex + PRINTER_NAME_TAG.Length;

            string driverName = printer.Substring(driverIndex, portsIndex - driverIndex);
            string portNames = printer.Substring(portsIndexIndex, printerIndex - portsIndexIndex);
            string printerName = printer.Substring(printerIndexIndex);
            List<string> ports = portNames.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();

            return new DiscoveredPrinterDriver(printerName, driverName, ports);
        }
    }
}
