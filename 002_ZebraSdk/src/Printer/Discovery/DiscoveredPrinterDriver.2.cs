using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery {
    /// <summary>
    /// A printer found through an installed print driver; its address is the printer name as shown
    /// in the printers folder.
    /// </summary>
    public class DiscoveredPrinterDriver : DiscoveredPrinter {
        /// <summary>
        /// A driver that this printer is connected to.
        /// </summary>
        private string driverName;

        /// <summary>
        /// The name of the printer as seen in the printers folder.
        /// </summary>
        private string printerName;

        /// <summary>
        /// The port names of this discovered printer.
        /// </summary>
        internal List<string> PortNames {
            get { return portNames; }
        }

        /// <summary>
        /// The printer name.
        /// </summary>
        public string PrinterName { get { return printerName; } }

        /// <summary>
        /// The port names of this discovered printer.
        /// </summary>
        private List<string> portNames = new List<string>();

        /// <summary>
        /// This constructor fills the discoSettings dictionary with values.
        /// </summary>
        /// <param name="printerName">The common name for the printer.</param>
        /// <param name="driverName">The driver name corresponding to the printer.</param>
        /// <param name="portNames">A list of associated ports for the printer.</param>
        public DiscoveredPrinterDriver(string printerName, string driverName, List<string> portNames) : base(printerName) {
            this.printerName = printerName;
            this.driverName = driverName;
            this.portNames = portNames;
            // Replaces any dictionary the base constructor set, so only the three keys below are
            // present.
            this.discoSettings = new Dictionary<string, string>();
            discoSettings.Add("PRINTER_NAME", this.printerName);
            discoSettings.Add("DRIVER_NAME", this.driverName);
            StringBuilder portNamesSB = new StringBuilder();
            // Ports are joined with commas and the trailing comma trimmed, for example
            // "USB001","USB002" gives "USB001,USB002"; an empty list gives an empty string.
            foreach (string portName in portNames) {
                portNamesSB.Append(portName + ",");
            }
            string portNamesList = portNamesSB.ToString().TrimEnd(',');
            discoSettings.Add("PORT_NAMES", portNamesList);
        }

        /// <summary>
        /// To string override.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return printerName;
        }

        /// <summary>
        /// Get a DriverPrinterConnection without performing synchronization.
        /// </summary>
        /// <returns>A generic Connection object.</returns>
        public override Connection GetConnection() {
            // Returns null rather than throwing when the driver connection cannot be made, so
            // callers must check for null.
            Connection connection = null;
            try {
                connection = new DriverPrinterConnection(printerName);
            } catch (ConnectionException) {
                // squash this silently, return null.
            }
            return connection;
        }

    }
}
