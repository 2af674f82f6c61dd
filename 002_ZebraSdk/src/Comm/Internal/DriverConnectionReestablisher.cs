/*
 * Reconnects to a printer reached through a driver connection. It copies the printer name and
 * timeouts from the old connection, sleeps a fixed minute, and builds a fresh
 * DriverPrinterConnection. It then waits on that connection with a base-class helper and passes a
 * new Link-OS printer plus the returned firmware version to the handler.
 */
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm.Internal
{
    class DriverConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        /// <summary>
        /// 60,000 ms, slept on the calling thread before the new connection is built.
        /// </summary>
        private static readonly int POWER_DOWN_DELAY = (int)(1000 * 60); //These printers are slow to power down

        public DriverConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
            
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            // Printer may not be ready to be discovered
            DriverPrinterConnection driverPrinterConnection = (DriverPrinterConnection)zebraPrinterConnection;
            // Copied so the replacement targets the same printer with the same read settings. The
            // cast above throws InvalidCastException if the base connection is not a
            // DriverPrinterConnection.
            string driverPrinterName = driverPrinterConnection.PrinterName;
            int maxReadTime = driverPrinterConnection.MaxTimeoutForRead;
            int timeToWaitForMoreData = driverPrinterConnection.TimeToWaitForMoreData;

            Sleeper.Sleep(POWER_DOWN_DELAY);

            // Create new connection
            Connection newConnection = new DriverPrinterConnection(driverPrinterName, maxReadTime, timeToWaitForMoreData);
            string fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(newConnection);

            // New connection may have different capabilities, better factory call
            ZebraPrinterLinkOs printer = ZebraPrinterFactory.CreateLinkOsPrinter(
                ZebraPrinterFactory.GetInstance(newConnection));
            handler.PrinterOnline(printer, fwVersion);
        }
    }
}
