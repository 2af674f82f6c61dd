/*
 * Describes a printer reached through an installed print driver, keeping its printer name, driver
 * name and port names and exposing them as discovery settings; GetConnection opens a driver
 * connection by printer name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Discovery
{
    public class DiscoveredPrinterDriver : DiscoveredPrinter
    {
        /// <summary>
        /// Holds the caller's list itself, not a copy, so later changes show through PortNames but
        /// not in the PORT_NAMES setting built once in the constructor.
        /// </summary>
        private List<String> portNames = new List<String>();
        private String driverName;
        private String printerName;

        internal List<string> PortNames
        {
            get { return portNames; }
        }

        public string PrinterName
        {
            get { return printerName; }
        }

        public DiscoveredPrinterDriver(String printerName, String driverName, List<String> portNames)
            : base(printerName)
        {
            this.printerName = printerName;
            this.driverName = driverName;
            this.portNames = portNames;
            // Replaces whatever settings the base constructor set up, so only these two keys and
            // PORT_NAMES are present.
            this.discoSettings = new Dictionary<string, string>(){
                { "PRINTER_NAME", this.printerName },
                { "DRIVER_NAME", this.driverName}
            };
            StringBuilder stringBuilder = new StringBuilder();
            foreach (String portName in portNames)
            {
                stringBuilder.Append($"{portName},");
            }
            // Joins the ports with commas, e.g. USB001 and USB002 give "USB001,USB002," then
            // "USB001,USB002"; an empty list gives an empty string.
            string portNamesString = stringBuilder.ToString().TrimEnd(',');
            discoSettings.Add("PORT_NAMES", portNamesString);
        }

        public override string ToString()
        {
            return printerName;
        }

        /// <summary>
        /// Returns a new connection.
        /// </summary>
        /// <returns> The new connection.</returns>
        public override Connection GetConnection()
        {
            // Callers get null when the driver connection rejects the printer with a
            // ConnectionException; other exceptions still propagate.
            Connection connection = null;
            try
            {
                connection = new DriverPrinterConnection(this.printerName);
            }
            catch (ConnectionException)
            {
                //This means that the printer is driver discoverable but not compatible through the SDK
                //Return null as a result
            }
            return connection;
        }
    }
}
