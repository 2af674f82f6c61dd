/*
 * Polls for a USB printer to return and then reports it to a reconnection handler. Each pass of
 * the loop lists attached printers and picks the one whose symbolic name or serial matches the old
 * connection. It swaps that one in as zebraPrinterConnection, opens it and builds a Link-OS
 * printer. On ConnectionException the loop closes the connection and retries every 2.5 seconds.
 * ReestablishConnection then reads appl.name over the new printer's connection and hands it to
 * PrinterOnline as the firmware version.
 */
using Zebra.Sdk.Printer;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Util.Internal;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Zebra.Sdk.Comm.Internal
{
    class UsbConnectionReestablisher : ConnectionReestablisherBase, ConnectionReestablisher
    {
        public UsbConnectionReestablisher(Connection c, long thresholdTime) : base(c, thresholdTime)
        {
        }

        public override void ReestablishConnection(PrinterReconnectionHandler handler) {
            ZebraPrinterLinkOs newPrinter = WaitForUsbPrinterToComeOnlineViaSgdAndGetFwVer();
            try
            {
                // Any failure here, including from the handler, is rethrown as ConnectionException
                // with the original as inner exception.
                string fwVersion = SGD.GET("appl.name", newPrinter.Connection);
                handler.PrinterOnline(newPrinter, fwVersion);
            }
            catch (Exception e)
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        protected ZebraPrinterLinkOs WaitForUsbPrinterToComeOnlineViaSgdAndGetFwVer()
        {
            // Resets the base-class start time before polling. Math.Abs keeps it non-negative once
            // Environment.TickCount wraps to negative values.
            startTime = Math.Abs(Environment.TickCount);

            string symbolicNameToFind = zebraPrinterConnection.SimpleConnectionName;
            // Requires the current connection to be a UsbConnection. The name and serial captured
            // here stay fixed while zebraPrinterConnection is replaced in the loop.
            string serialNumberToFind = ((UsbConnection)zebraPrinterConnection).SerialNumber;
            int timeout = zebraPrinterConnection.MaxTimeoutForRead;
            int ttl = zebraPrinterConnection.TimeToWaitForMoreData;

            while (true)
            {
                try
                {
                    Dictionary<string, string> foundPrinterIdMap = new Dictionary<string, string>();

                    List<string> printers = GetEnumeratedPrinters();

                    UsbConnection printerConnection = null;
                    foreach (string symbolicName in printers)
                    {
                        printerConnection = new UsbConnection(symbolicName, timeout, ttl);
                        // A printer counts as the same one if its symbolic name is unchanged or
                        // its SERIAL_NUMBER matches. The || skips the map lookup on a name match.
                        foundPrinterIdMap = GetPrinterIdMap(symbolicName, printerConnection);

                        // Does our version of the ID match?
                        if (symbolicNameToFind.Equals(symbolicName) || serialNumberToFind.Equals(foundPrinterIdMap["SERIAL_NUMBER"]))
                        {
                            break;
                        }
                        else
                        {
                            // Reset on every non-match, so a pass that finds nothing ends with
                            // null.
                            printerConnection = null;
                        }
                    }
                    // With no match, the old connection is kept and opened again, so a printer
                    // that reappears under the same name can still succeed.
                    if (printerConnection != null)
                    {
                        zebraPrinterConnection = printerConnection;
                    }
                    // Do we have a valid connection to our printer?
                    zebraPrinterConnection.Open();
                    ZebraPrinterLinkOs printer = ZebraPrinterFactory.CreateLinkOsPrinter(ZebraPrinterFactory.GetInstance(zebraPrinterConnection));
                    if (printer == null)
                    {
                        // A null printer becomes a ConnectionException so it takes the same
                        // close-and-retry path as a failed Open.
                        throw new ConnectionException("Printer is not responding");
                    }
                    else
                    {
                        return printer;
                    }
                }
                catch (ConnectionException) {
                    // Close the last connection if it exists
                    try
                    {
                        // Close errors are swallowed so a dead connection does not stop the retry.
                        zebraPrinterConnection.Close();
                    }
                    catch (ConnectionException) { }
                }
                // The loop ends only by returning a printer or by an exception other than
                // ConnectionException escaping it.
                Sleeper.Sleep(2500);
                TimeoutCheck();
            }
        }

        /// <summary>
        /// Returns an empty map off Windows, or when the query throws ConnectionException. On
        /// Windows it uses the Connection overload of LoadDeviceIdMap, so non-card printers report
        /// device.unique_id as SERIAL_NUMBER.
        /// </summary>
        private Dictionary<string, string> GetPrinterIdMap(string printerName, Connection connection)
        {
            Dictionary<string, string> printerIdMap = new Dictionary<string, string>();
            
            try
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    printerIdMap = new UsbUtils().LoadDeviceIdMap(printerName, connection);
                }
            }
            catch (ConnectionException)
            {
            }
            return printerIdMap;
        }

        private List<string> GetEnumeratedPrinters()
        {
            List<string> printers = new List<string>();
            // Off Windows the list stays empty, so each pass only retries the old connection.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                printers = Usb.Direct.UsbDevice.EnumeratePrinters().ToList<string>();
            }
            return printers;
        }
    }
}
