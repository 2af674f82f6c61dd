using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using Zebra.Sdk.Comm.Internal;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Comm.Usb.Direct;
using System.Linq;
using Zebra.Sdk.Util.Internal;
using Zebra.Sdk.Util;

namespace Zebra.Sdk.Comm
{
    /// <summary>
    /// USB link to a printer on Windows; read data may be held in a local buffer between
    /// BytesAvailable and single-byte reads, so the two calls share state.
    /// </summary>
    public class UsbConnection : ConnectionA, ConnectionI
    {
        private string serialNumber = null;
        protected string symbolicName = null;
        private byte[] temporaryReadBuffer = null;
        private UsbDevice usbDevice = null;
        private readonly UsbUtils usbUtils = new UsbUtils();

        /// <summary>
        /// Establishes a connection with the default timeout on the Connection for the when using this Connection for reading.
        /// 
        /// Example format: USB:VID=vvvv&PID=pppp&MI=mmmm&SN=serialnumber  <-- for multi-interface devices (do not include NULL termination character)
        /// 
        /// Example format: USB:VID=vvvv&PID=pppp&SN=serialnumber  <-- for single-interface devices (do not include NULL termination character)
        /// 
        /// Example format: USB:currentPrinter
        /// 
        /// Example format: USB:issuedCardPrinter
        /// </summary>
        /// <param name="symbolicName">The string representing the symbolic name of the USB device.</param>
        public UsbConnection(string symbolicName) : this(symbolicName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA)
        {
        }

        /// <summary>
        /// Establishes a connection with a supplied timeout on the Connection for when using this Connection for reading. It also takes
        /// timeout delay which allows method to fail before the specified time if no bytes are available to read.
        /// 
        /// Example format: USB:VID=vvvv&PID=pppp&MI=mmmm&SN=serialnumber  <-- for multi-interface devices (do not include NULL termination character)
        /// 
        /// Example format: USB:VID=vvvv&PID=pppp&SN=serialnumber  <-- for single-interface devices (do not include NULL termination character)
        /// 
        /// Example format: USB:currentPrinter
        /// 
        /// Example format: USB:issuedCardPrinter
        /// </summary>
        /// <param name="symbolicName">The string representing the symbolic name of the USB device.</param>
        /// <param name="maxTimeoutForRead">The maximum amount of time in seconds to wait before timeout during any read calls.</param>
        /// <param name="timeToWaitForMoreData">The amount of time in seconds to wait before timeout when a read call has received no data. This value is generally shorter than the maxTimeoutForRead.</param>
        public UsbConnection(string symbolicName, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            CreateUsbConnection(symbolicName, maxTimeoutForRead, timeToWaitForMoreData);
        }

        /// <summary>
        /// Shared by every constructor so the Windows check and the device setup happen the same
        /// way whatever the input form.
        /// </summary>
        private void CreateUsbConnection(string symbolicName, int maxTimeoutForRead, int timeToWaitForMoreData)
        {
            // The USB device layer is Windows only, so any other OS fails at construction rather
            // than at Open.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new ConnectionException("Unsupported OS '" + RuntimeInformation.OSDescription + "'");
            }
            this.symbolicName = symbolicName;
            this.maxTimeoutForRead = maxTimeoutForRead;
            this.timeToWaitForMoreData = timeToWaitForMoreData;
            usbDevice = new UsbDevice(symbolicName) { MaxReadTimeout = maxTimeoutForRead };
        }

        /// <summary>
        /// This instantiates an instance of UsbConnection from a connection in the xxx_CONNECTION form. The Starting xxx_ is removed before the connection has this format.
        /// 
        /// Example format: USB:VID=vvvv&PID=pppp&MI=mmmm&SN=serialnumber  <-- for multi-interface devices (do not include NULL termination character)
        ///
        /// Example format: USB:VID=vvvv&PID=pppp&SN=serialnumber  <-- for single-interface devices (do not include NULL termination character)
        ///
        /// Example format: USB:currentPrinter
        /// 
        /// Example format: USB:issuedCardPrinter
        /// </summary>
        /// <param name="connectionInfo"> The connection info that conforms to ConnectionFormatUtility specifications</param>
        /// <exception cref="NotMyConnectionDataException"> If this class doesn't understand the given format.</exception>
        protected UsbConnection(ConnectionInfo connectionInfo)
        {
            string shiftedInnerConnection = connectionInfo.GetMyData();
            // Group 2 is the path from the usb#vid part through the pid digits and the rest,
            // without any USB_DIRECT: prefix and trailing spaces.
            String regex = "^\\s*(USB_DIRECT:)?([^:]*(usb#vid\\D){1}([a-f0-9]+)(\\Dpid\\D){1}([a-f0-9]+)[^:]+)\\s*$";

            List<String> capturedStrings = RegexUtil.GetMatches(regex, shiftedInnerConnection);
            if (capturedStrings.Count == 0)
            {
                throw new NotMyConnectionDataException("USB Connection doesn't understand " + shiftedInnerConnection);
            }
            symbolicName = shiftedInnerConnection;

            // With a match, index 2 holds the trimmed path; otherwise the raw connection text is
            // kept as the symbolic name.
            if (capturedStrings.Count > 2)
            {
                symbolicName = capturedStrings[2];
            }

            // The parsed text may be a shortened form of the device path, so it is swapped for the
            // full address of any discovered printer whose address ends with it once backslashes
            // and question marks are dropped. If several match, the last one wins.
            List<DiscoveredPrinter> discoveredUsbPrinters = UsbDiscoverer.GetZebraUsbPrinters().ToList<DiscoveredPrinter>();
            foreach (DiscoveredPrinter printer in discoveredUsbPrinters)
            {
                if (printer.Address.EndsWith(symbolicName.Replace("\\", "").Replace("?", "")))
                {
                    symbolicName = printer.Address;
                }
            }

            CreateUsbConnection(symbolicName, DEFAULT_MAX_TIMEOUT_FOR_READ, DEFAULT_TIME_TO_WAIT_FOR_MORE_DATA);
        }

        internal virtual List<DiscoveredPrinter> GetZebraUsbPrinters()
        {
            return UsbDiscoverer.GetZebraUsbPrinters().ToList<DiscoveredPrinter>();
        }

        public override void Open()
        {
            OpenPrinter();
        }

        /// <summary>
        /// Calling this again while connected does nothing. A closed connection gets a new device
        /// object, because Close disposes the old one and sets it to null.
        /// </summary>
        private void OpenPrinter()
        {
            try
            {
                if (isDeviceConnected)
                {
                    return;
                }

                if (usbDevice == null)
                {
                    usbDevice = new UsbDevice(symbolicName) { MaxReadTimeout = maxTimeoutForRead };
                }
                // The device map has to be loaded before Open so the device has its attributes. On
                // the first load this also briefly opens the device to query the serial number.
                LoadDeviceMap();

                isDeviceConnected = usbDevice.Open();
                if (!isDeviceConnected)
                {
                    // The bare exception is only there to reach the catch below, which turns every
                    // non-connection failure into one ConnectionException naming the device.
                    throw new Exception();
                }
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception)
            {
                throw new ConnectionException("Unable to connect to USB device '" + symbolicName + "'");
            }
        }

        public override void Close()
        {
            ClosePrinter();
        }

        private void ClosePrinter()
        {
            if (usbDevice != null)
            {
                usbDevice.Dispose();
                usbDevice = null;
            }
            isDeviceConnected = false;
        }

        public override void Write(Byte[] data)
        {
            WriteToPrinter(data);
        }

        /// <summary>
        /// The requested slice is copied into its own array because the device write takes a whole
        /// buffer and a length, not an offset.
        /// </summary>
        public override void Write(Byte[] data, Int32 offset, Int32 length)
        {
            byte[] newData = new byte[length];
            Array.Copy(data, offset, newData, 0, newData.Length);
            WriteToPrinter(newData);
        }

        private void WriteToPrinter(byte[] data)
        {
            usbDevice.Write(data, data.Length);
            // Data is logged only after the device write returns, so a write that throws is never
            // logged.
            WriteToLogStream(data, 0, data.Length);
        }

        public override int ReadChar()
        {
            if (Connected)
            {
                Byte[] data = Read(1);
                if (data == null || data.Length == 0)
                {
                    return -1;
                }
                else
                {
                    return data[0];
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Reads what is available: the local buffer that BytesAvailable fills, drained whole.
        /// </summary>
        public override byte[] Read()
        {
            return Read(-1) ?? new byte[0];
        }

        /// <summary>
        /// Reads of more than one byte go straight to the device only while the local buffer is
        /// empty. Bytes already buffered by BytesAvailable are handed out first.
        /// </summary>
        public override Byte[] Read(Int32 maxBytesToRead)
        {
            byte[] retval = null;
            if (maxBytesToRead > 1 && (temporaryReadBuffer == null || temporaryReadBuffer.Length == 0))
            {
                retval = usbDevice.Read(maxBytesToRead);
            }
            else
            {
                // Called for its side effect: it fills the local buffer from the device when the
                // buffer is empty.
                int bytesAvailable = BytesAvailable();
                if (temporaryReadBuffer != null)
                {
                    // A negative count or one at least the buffer length drains the whole buffer
                    // and clears it.
                    if (maxBytesToRead < 0 ||
                        maxBytesToRead >= temporaryReadBuffer.Length)
                    {
                        retval = new byte[temporaryReadBuffer.Length];
                        Array.Copy(temporaryReadBuffer, 0, retval, 0, temporaryReadBuffer.Length);
                        temporaryReadBuffer = null;
                    }
                    else
                    {
                        // Partial take: with a 5-byte buffer and a count of 1, one byte is
                        // returned and the other 4 move into a new 4-byte buffer.
                        retval = new byte[maxBytesToRead];
                        Array.Copy(temporaryReadBuffer, 0, retval, 0, maxBytesToRead);
                        int remainderLen = temporaryReadBuffer.Length - maxBytesToRead;
                        byte[] temp = new byte[remainderLen];
                        Array.Copy(temporaryReadBuffer, maxBytesToRead, temp, 0, remainderLen);
                        temporaryReadBuffer = temp;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Because this reads up to 1024 bytes from the device into the local buffer, asking what
        /// is available uses up device data. The buffered bytes must then be taken through Read.
        /// </summary>
        public override Int32 BytesAvailable()
        {
            int retval;
            try
            {
                if (temporaryReadBuffer != null && temporaryReadBuffer.Length > 0)
                {
                    retval = temporaryReadBuffer.Length;
                }
                else
                {
                    //try a read - if nothing, return 0; an empty buffer is refilled the same way
                    temporaryReadBuffer = usbDevice.Read(1024);
                    if (temporaryReadBuffer == null)
                    {
                        retval = 0;
                    }
                    else if ((temporaryReadBuffer.Length == 1) && (temporaryReadBuffer[0] == 0))
                    {
                        retval = 0;
                        temporaryReadBuffer = null;
                    }
                    else
                    {
                        retval = temporaryReadBuffer.Length;
                    }
                }
            }
            catch (Exception)
            {
                throw new ConnectionException("Failed to read from the USB port: " + symbolicName);
            }
            return retval;
        }

        /// <summary>
        /// Attributes load only once. After that the cached map is given to each new device object
        /// that Open creates.
        /// </summary>
        private void LoadDeviceMap()
        {
            if (ConnectionAttributes == null || ConnectionAttributes.Count == 0)
            {
                ConnectionAttributes = usbUtils.LoadDeviceIdMap(symbolicName, usbDevice);
                if (string.IsNullOrEmpty(serialNumber))
                {
                    serialNumber = GetSerialNumber();
                }
            }
            usbDevice.ConnectionAttributes = ConnectionAttributes;
        }

        /// <summary>
        /// Returns the standard format for a USB connection.
        /// </summary>
        /// <returns>Standard format for a USB connection</returns>
        public override string SimpleConnectionName
        {
            get
            {
                string connectionStatement = null;
                if (ConnectionAttributes != null)
                {
                    if (ConnectionAttributes.ContainsKey("ADDRESS"))
                    {
                        connectionStatement = ConnectionAttributes["ADDRESS"];
                    }
                }
                return connectionStatement;
            }
        }

        public virtual String SerialNumber
        {
            get { return serialNumber; }
        }

        private string ConnectionBuilderPrefix
        {
            get
            {
                return "USB_DIRECT";
            }
        }

        public override string ToString()
        {
            return ConnectionBuilderPrefix + ":" + SimpleConnectionName;
        }

        /// <summary>
        /// Card printers get a reestablisher loaded by reflection and take the threshold as an int,
        /// so values beyond int range are cut off.
        /// </summary>
        public override ConnectionReestablisher GetConnectionReestablisher(long thresholdTime)
        {
            if (usbUtils.IsCardPrinter(ConnectionAttributes))
            {
                return ReflectionUtil.LoadUsbCardConnectionReestablisher(this, (int)thresholdTime);
            }
            else
            {
                return new UsbConnectionReestablisher(this, thresholdTime);
            }
        }

        /// <summary>
        /// Gets or Sets the maximum time the connection will wait while performing read operations.
        /// </summary>
        public override int MaxTimeoutForRead
        {
            get
            {
                return maxTimeoutForRead;
            }
            set
            {
                maxTimeoutForRead = value;
            }
        }

        public override string Manufacturer
        {
            get
            {
                string manufacturer = null;
                if (ConnectionAttributes != null)
                {
                    if (ConnectionAttributes.ContainsKey("MFG"))
                    {
                        manufacturer = ConnectionAttributes["MFG"];
                    }
                }
                return manufacturer;
            }
        }


        /// <summary>
        /// Get the serial number of the printer being connected to.
        /// </summary>
        /// <returns>The printer serial number.</returns>
        private string GetSerialNumber()
        {
            string serial = ConnectionAttributes["SERIAL_NUMBER"];
            if (!usbUtils.IsCardPrinter(ConnectionAttributes))
            {
                try
                {
                    // Opens the device directly rather than through OpenPrinter, because this runs
                    // while the connection is still opening. The finally block closes it again.
                    usbDevice.Open();

                    WriteToPrinter(System.Text.Encoding.UTF8.GetBytes("! U1 getvar \"device.unique_id\"\r\n"));

                    // The reply is taken as one read of up to 1024 bytes, and only surrounding
                    // quotes are stripped from it.
                    String strVal = System.Text.Encoding.UTF8.GetString(usbDevice.Read(1024));
                    if (string.IsNullOrEmpty(strVal) == false)
                    {
                        serial = StringUtilities.StripQuotes(strVal);
                        ConnectionAttributes["SERIAL_NUMBER"] = serial;
                    }
                }
                catch (ConnectionException) { }
                finally
                {
                    try
                    {
                        usbDevice.Close();
                    }
                    catch (ConnectionException) { }
                }
            }
            return serial;
        }

        internal Dictionary<string, string> ConnectionAttributes { get; private set; }
    }
}
