using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Comm.Usb.Driver;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Util;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.Comm
{
    /**
     * Encapsulates the ability to read and write commands to printers via the Microsoft Driver interface, instead of direct USB connection.
     * This 'proxy' connection allows commands to be sent to a printer through its installed Windows driver.
     */
    public class DriverPrinterConnection : ConnectionA, IDisposable
    {

        /** Prefix that should always show up in a connection string connecting via DriverPrinterConnection */
        private String ConnectionBuilderPrefix => "USB";

        /** The underlying printer name. */
        public string PrinterName { get; }

        /// <summary>
        /// This buffers bytes already taken from the printer by BytesAvailable or ReadChar, so
        /// later reads return them first.
        /// </summary>
        private System.IO.MemoryStream bOut;

        private UsbDeviceDriver usbDeviceDriver;

        private bool disposedValue = false; // To detect redundant calls

        protected DriverPrinterConnection(ConnectionInfo connectionInfo)
        {
            // On systems other than Windows this throws NotMyConnectionDataException, which lets
            // the builder skip this type.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new NotMyConnectionDataException("Invalid OS");
            }
            string myData = connectionInfo.GetMyData();
            // USB addresses at this time are simply their printer name.
            // Optionally prefixed by USB or USB:
            String regexGeneric = @"^\s*((?i)USB:)?([^:]+)\s*$";
            var matches = RegexUtil.GetMatches(regexGeneric, myData);
            if (matches.Count == 0)
            {
                throw new NotMyConnectionDataException("USB Connection doesn't understand " + myData);
            }
            // Index 2 is the printer name and can include surrounding whitespace trimmed by the
            // \s* anchors.
            this.PrinterName = matches[2];
            this.maxTimeoutForRead = ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ;
            this.timeToWaitForMoreData = ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA;
            this.bOut = new System.IO.MemoryStream();
        }

        /**
       * Create a new connection using a Driver to a printer installed on the windows
       * print manager.
       * 
       * @param printerName The name of the print queue (printer) to connect to.
       */
        public DriverPrinterConnection(String printerName) :
            this(printerName, ConnectionA.DEFAULT_MAX_TIMEOUT_FOR_READ, ConnectionA.DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        public DriverPrinterConnection(String printerName, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The public constructors throw ConnectionException instead, because the
                // string-based constructor is not involved.
                throw new ConnectionException("Invalid OS");
            }

            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            this.PrinterName = printerName;
            this.bOut = new System.IO.MemoryStream();
        }

        public override void Open()
        {
            // Opening again while connected does nothing.
            if (Connected)
            {
                return;
            }

            bool printerFound = false;
            List<DiscoveredPrinterDriver> zebraDriverPrinterList = UsbDiscoverer.GetZebraDriverPrinters();
            foreach (DiscoveredPrinterDriver printer in zebraDriverPrinterList)
            {
                // The name is compared with ordinal, case-sensitive equality against the
                // discovered driver printers.
                if (printer.PrinterName.Equals(PrinterName))
                {
                    printerFound = true;
                    break;
                }
            }

            if (!printerFound)
            {
                throw new ConnectionException("No installed printer named " + PrinterName);
            }

            // The driver object is created once and reused across reopenings.
            if (usbDeviceDriver == null)
            {
                usbDeviceDriver = new UsbDeviceDriver();
            }

            if (!usbDeviceDriver.OpenPrinter(PrinterName))
            {
                throw new ConnectionException("Failed to open printer " + PrinterName);
            }

            isDeviceConnected = true;
        }

        public override void Close()
        {
            if (Connected)
            {
                // A failed close throws and leaves the connection marked as connected.
                if (!usbDeviceDriver.ClosePrinter(PrinterName))
                {
                    throw new ConnectionException("Failed to close printer " + PrinterName);
                }
                isDeviceConnected = false;
            }
        }

        /// <summary>
        /// Reads all buffered data and any data available from the printer.
        /// </summary>
        /// <remarks>
        /// The Microsoft driver interface does not directly support this method, as it is a "one way" connection only for sending data.
        /// As with any Microsoft driver specific reading, this can be unreliable with varying degrees of
        /// speed depending on how the host system has decided to queue jobs, so this method has no guarantees of success.    
        /// </remarks>
        /// <returns> A byte[] of the response returned, or null if the connection is not open </returns>
        public override byte[] Read()
        {
            if (Connected)
            {
                // Buffered bytes come before the fresh printer data, and the buffer is then
                // replaced with an empty one.
                byte[] bOutBytes = bOut.Length > 0 ? bOut.ToArray() : new byte[0];

                byte[] readFromPrinter = ReadFromPrinter();

                byte[] toReturn = new byte[readFromPrinter.Length + bOutBytes.Length];
                Array.Copy(bOutBytes, 0, toReturn, 0, bOutBytes.Length);
                Array.Copy(readFromPrinter, 0, toReturn, bOutBytes.Length, readFromPrinter.Length);

                this.bOut = new System.IO.MemoryStream();

                return toReturn;
            }
            return null;
        }

        /// <summary>
        /// Reads the next character from the buffered data or from the printer.
        /// </summary>
        /// <remarks>
        /// The Microsoft driver interface does not directly support this method, as it is a "one way" connection only for sending data.
        /// 
        /// As with any Microsoft driver specific reading, this can be unreliable with varying degrees of
        /// speed depending on how the host system has decided to queue jobs, so this method has no guarantees of success.    
        /// </remarks>
        /// <returns> The next character in the returned response </returns>
        public override int ReadChar()
        {
            if (Connected)
            {
                byte[] chars;
                // The buffer is used when it holds data. Otherwise one chunk is fetched from the
                // printer.
                if (bOut.Length == 0)
                {
                    chars = ReadFromPrinter();
                }
                else
                {
                    chars = bOut.ToArray();
                }

                if (chars == null || chars.Length == 0)
                {
                    return -1;
                }

                // The first byte is returned and the rest is buffered for later calls. For
                // example, 3 bytes read returns byte 0 and keeps 2.
                bOut = new System.IO.MemoryStream();

                bOut.Write(chars, 1, (int)chars.Length - 1);

                return chars[0] & 0xff;
            }
            return -1;
        }

        public override void Write(byte[] data, int offset, int length)
        {
            if (!Connected)
            {
                throw new ConnectionException("The connection is not open");
            }

            // Every write gets its own temp file, so concurrent writes cannot collide on it.
            string tempFilePath = "";
            try
            {
                // Microsoft driver interface can only handle strings, or file input, so write it to a file. Go ahead and write it as a binary file anyway.
                tempFilePath = System.IO.Path.GetTempFileName();

                using (System.IO.FileStream fileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create))
                {
                    fileStream.Write(data, offset, length);
                    fileStream.Flush();
                }

                // Writes to printer using filepath
                if (!(bool)usbDeviceDriver.SendFileToPrinter(PrinterName, tempFilePath))
                {
                    throw new ConnectionException("Error writing to connection: " + this.PrinterName);
                }

                // Data reaches the log stream only after the driver reports success.
                WriteToLogStream(data, offset, length);
            }
            catch (ConnectionException)
            {
                // Swallow the copy/conversion of exception in the generic handler, as that will be a redundant exception.
                throw;
            }
            catch (Exception ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempFilePath) && System.IO.File.Exists(tempFilePath))
                {
                    System.IO.File.Delete(tempFilePath);
                }
            }
        }

        public override int BytesAvailable()
        {
            int bytesAvailable = 0;
            // When not connected, or when data is already buffered, this reports only the buffered
            // length without reading from the printer.
            if (!Connected || bOut.Length != 0)
            {
                bytesAvailable = (int)bOut.Length;
            }
            else
            {
                // Since there's no way to check when printer communications are complete, this is a mostly unreliable way to determine if there is data available to read or not.
                byte[] chunk = ReadFromPrinter();

                // Any actual read error will just cause bytes read to be 0 and in this case the same as "no data".
                if (chunk.Length < 0)
                {
                    throw new ConnectionException("Failed to read from the USB port: " + PrinterName);
                }

                // Any chunk read here is kept in the buffer, so polling for availability does not
                // lose data.
                if (chunk.Length != 0)
                {
                    try
                    {
                        bOut.Write(chunk, 0, chunk.Length);
                    }
                    catch (System.IO.IOException)
                    {
                        throw new ConnectionException("Failed to read from the USB port: " + PrinterName);
                    }
                    bytesAvailable += chunk.Length;
                }
            }

            return bytesAvailable;
        }

        protected byte[] ReadFromPrinter()
        {
            // This returns whatever the driver hands back. Read and BytesAvailable use the result
            // without a null check.
            return usbDeviceDriver.GetBinaryDataFromPrinter(this.PrinterName);
        }

        public override String ToString()
        {
            return ConnectionBuilderPrefix + ":" + PrinterName;
        }

        public override string SimpleConnectionName => this.PrinterName;

        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            return new DriverConnectionReestablisher(this, thresholdTime);
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Resources are released only once; later calls do nothing. The printer is not closed
            // here.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (bOut != null)
                    {
                        bOut.Dispose();
                        bOut = null;
                    }
                    if (usbDeviceDriver != null)
                    {
                        usbDeviceDriver.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
