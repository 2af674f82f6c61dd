using System;
using System.Collections.Generic;
using System.Linq;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Comm.Usb;
using Zebra.Sdk.Comm.Usb.Direct;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// This class handles reestablishing driver connections.
    /// </summary>
    internal class DriverConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        /// <summary>
        /// POWER_DOWN_DELAY - A value to indicate how long the thread should wait in milliseconds before trying to reconnect after sending a reset command.
        /// </summary>
        private static readonly int POWER_DOWN_DELAY = 60000;

        /// <summary>
        /// Constructor for the DriverConnectionReestablisher.
        /// </summary>
        /// <param name="c">A Connection object.</param>
        /// <param name="thresholdTime">The timeout threshold.</param>
        public DriverConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        /// <inheritdoc/>
        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            // This cast holds only when the base connection is a DriverPrinterConnection, and it
            // throws otherwise.
            DriverPrinterConnection driverConnection = (DriverPrinterConnection)zebraPrinterConnection;
            // The name and timeouts are copied before the wait so that the new connection is built
            // with the same settings.
            String printerName = driverConnection.PrinterName;
            int maxTimeoutForRead = driverConnection.MaxTimeoutForRead;
            int timeToWait = driverConnection.TimeToWaitForMoreData;
            // This waits a fixed 60 seconds so the printer has time to go down after the reset;
            // reconnecting earlier could reach the printer before it has restarted.
            Sleeper.Sleep(POWER_DOWN_DELAY);

            //Driver connections don't need serial numbers because only one will connect to that driver at a time.
            //So there is no contention for that driver. So even if we can't get the serial all we need to do is create the driver connection.
            DriverPrinterConnection driverPrinterConnection = new DriverPrinterConnection(printerName, maxTimeoutForRead, timeToWait);

            // The firmware version comes back from the same wait that confirms the printer is
            // answering again.
            String fwVersion = WaitForPrinterToComeOnlineViaSgdAndGetFwVer(driverPrinterConnection);
            ZebraPrinterLinkOs linkOsPrinter = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(driverPrinterConnection));

            handler.PrinterOnline(linkOsPrinter, fwVersion);
        }
    }

    /// <summary>
    /// This class handles reestablishing USB connections.
    /// </summary>
    internal class UsbConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        /// <summary>
        /// Constructor for the UsbConnectionReestablisher class.
        /// </summary>
        /// <param name="c">A Connection object.</param>
        /// <param name="thresholdTime">The timeout threshold</param>
        public UsbConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        /// <inheritdoc/>
        public override void ReestablishConnection(PrinterReconnectionHandler handler)
        {
            ZebraPrinterLinkOs printer = WaitForUsbPrinterToComeOnlineViaSgdAndGetFwVer();
            try
            {
                // The firmware version is read from "appl.name" on the reopened connection, and
                // any failure is wrapped as a ConnectionException.
                String fwVersion = SGD.GET("appl.name", printer.Connection);
                handler.PrinterOnline(printer, fwVersion);
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        /// <summary>
        /// Waits for a printer to come online via USB.
        /// </summary>
        /// <returns>A ZebraPrinterLinkOs object representing the printer we are reconnecting with.</returns>
        protected ZebraPrinterLinkOs WaitForUsbPrinterToComeOnlineViaSgdAndGetFwVer()
        {
            // Math.Abs keeps the start time non-negative after TickCount wraps into negative
            // values on long uptimes.
            startTime = Math.Abs(Environment.TickCount);
            // The old name and serial are captured before zebraPrinterConnection can be replaced
            // inside the loop.
            String oldName = zebraPrinterConnection.SimpleConnectionName;
            String oldSerial = ((UsbConnection)zebraPrinterConnection).SerialNumber;
            int maxTimeoutForRead = zebraPrinterConnection.MaxTimeoutForRead;
            int timeToWaitForMoreData = zebraPrinterConnection.TimeToWaitForMoreData;

            // This loops until a printer answers, pausing 2.5 seconds between attempts, and
            // TimeoutCheck sets the overall limit.
            while (true)
            {
                try
                {
                    Dictionary<string, string> map = new Dictionary<string, string>();
                    List<String> printerNames = GetEnumeratedPrinters();

                    UsbConnection? tmpConnection = null;

                    // A printer matches by its old symbolic name or by its old serial, because USB
                    // re-enumeration after a restart can give it a new name.
                    foreach (String printerName in printerNames)
                    {
                        tmpConnection = new UsbConnection(printerName, maxTimeoutForRead, timeToWaitForMoreData);
                        map = GetPrinterIdMap(printerName, tmpConnection);

                        // This indexer throws KeyNotFoundException when the map has no
                        // SERIAL_NUMBER, and only ConnectionException is caught below.
                        if (oldName.Equals(printerName) || oldSerial.Equals(map["SERIAL_NUMBER"]))
                        {
                            break;
                        }
                        else
                        {
                            tmpConnection = null;
                        }
                    }

                    // When nothing matched, the old connection object is reopened and tried again.
                    if (tmpConnection != null)
                    {
                        zebraPrinterConnection = tmpConnection;
                    }

                    zebraPrinterConnection.Open();

                    ZebraPrinterLinkOs? printer = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(zebraPrinterConnection));
                    if (printer == null)
                    {
                        throw new ConnectionException("Printer is not responding");
                    }

                    return printer;
                }
                catch (ConnectionException)
                {
                    try
                    {
                        // A failed attempt closes the connection so that the next attempt opens it
                        // fresh, and any error raised while closing is ignored.
                        zebraPrinterConnection.Close();

                    }
                    catch (ConnectionException) { } //DISCARD

                }
                Sleeper.Sleep(2500);
                TimeoutCheck();
            }
        }

        private Dictionary<string, string> GetPrinterIdMap(String printerName, Connection connection)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            try
            {
                // On platforms other than Windows the map stays empty and the list holds no
                // printers.
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    map = new UsbUtils().LoadDeviceIdMap(printerName, connection);
                }
            }
            catch (ConnectionException) { }
            return map;

        }

        private List<String> GetEnumeratedPrinters()
        {
            List<String> printerNames = new List<String>();
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                printerNames = UsbDevice.EnumeratePrinters().ToList();
            }

            return printerNames;
        }
    }
}
