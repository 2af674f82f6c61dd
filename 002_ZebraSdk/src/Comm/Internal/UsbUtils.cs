using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zebra.Sdk.Comm.Usb;
using Zebra.Sdk.Printer.Discovery;
using Zebra.Sdk.Comm.Usb.Direct;
using System.Globalization;

namespace Zebra.Sdk.Comm.Internal
{
    internal class UsbUtils
    {
        private const int ZEBRA_USB_VID = 0x0A5F;

        /// <summary>
        /// Devices with these product IDs carry the vendor ID but are never listed as printers.
        /// </summary>
        private static readonly List<int> ZEBRA_PID_EXCLUSION_LIST = [0x00F6, 0x005C, 0x0050];

        private static readonly List<string> cardCommandIdValues = ["zmotif"];

        public List<DiscoveredUsbPrinter> EnumeratePrinters()
        {
            return EnumeratePrinters(null);
        }

        public List<DiscoveredUsbPrinter> EnumeratePrinters(DiscoveredPrinterFilter deviceFilter)
        {
            try
            {
                // A null filter is replaced by one that accepts every printer.
                if (deviceFilter == null)
                {
                    deviceFilter = new DeviceFilterImpl();
                }

                List<DiscoveredUsbPrinter> discoPrinters = [];

                List<String> deviceList = UsbDevice.EnumeratePrinters();

                if (deviceList.Count > 0)
                {
                    //we found some usb devices so go get their connection attributes
                    foreach (String symbolicName in deviceList)
                    {
                        DiscoveredUsbPrinter discoPrinter = GetDiscoveredPrinter(symbolicName);
                        LoadZebraPrintersIntoArray(ref discoPrinters, discoPrinter, deviceFilter);
                    }
                }

                return discoPrinters;
            }
            catch (ArgumentException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            catch (FormatException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            catch (OutOfMemoryException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
            catch (TimeoutException ex)
            {
                throw new ConnectionException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a discovered usb printer from the given connection symbolic name.
        /// </summary>
        /// <param name="symbolicName">The connection symbolic name.</param>
        /// <returns>The discovered printer available through usb.</returns>
        protected DiscoveredUsbPrinter GetDiscoveredPrinter(String symbolicName)
        {
            return new DiscoveredUsbPrinter(symbolicName);
        }

        protected void LoadZebraPrintersIntoArray(ref List<DiscoveredUsbPrinter> discoPrinters, DiscoveredUsbPrinter discoPrinter, DiscoveredPrinterFilter deviceFilter)
        {
            Dictionary<string, string> connectionAttributes = discoPrinter.DiscoveryDataMap;

            int vendorId = GetVendorId(connectionAttributes);

            // Devices are matched by vendor ID first; when the vendor ID differs, the manufacturer
            // string from the device ID is used instead.
            if (vendorId == ZEBRA_USB_VID)
            {
                int productId = GetProductId(connectionAttributes);

                if (!ZEBRA_PID_EXCLUSION_LIST.Contains(productId))
                {
                    // Give the filter the chance to remove it from the list if needed
                    if (deviceFilter != null && deviceFilter.ShouldAddPrinter(discoPrinter))
                    {
                        discoPrinters.Add(discoPrinter);
                    }
                }

                // else ignore it as we do not want to add it to our list of available printers
            }
            else
            {
                // The manufacturer name is trimmed and lower-cased before it is compared, so case
                // and surrounding spaces do not matter.
                if (connectionAttributes.ContainsKey("MFG"))
                {
                    string manufacturerName = connectionAttributes["MFG"].Trim().ToLower();
                    if (manufacturerName == "zebra" || manufacturerName == "zebra technologies" || manufacturerName == "zebra card printer" || manufacturerName == "zebra digital card printer")
                    {
                        // Give the filter the chance to remove it from the list if needed
                        if (deviceFilter != null && deviceFilter.ShouldAddPrinter(discoPrinter))
                        {
                            discoPrinters.Add(discoPrinter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing or empty "vid" gives 0, which never equals the vendor ID, while text that is
        /// not hexadecimal throws a FormatException.
        /// </summary>
        private int GetVendorId(Dictionary<string, string> map)
        {
            int vendorId = 0;

            if (map.ContainsKey("vid"))
            {
                string vid = map["vid"];

                if (!string.IsNullOrEmpty(vid))
                {
                    vendorId = int.Parse(vid, System.Globalization.NumberStyles.HexNumber);
                }
            }

            return vendorId;
        }

        /// <summary>
        /// A missing or empty "pid" gives 0, and text that is not hexadecimal throws a
        /// FormatException.
        /// </summary>
        private int GetProductId(Dictionary<string, string> map)
        {
            int productId = 0;
            if (map.ContainsKey("pid"))
            {
                string pid = map["pid"];

                if (!string.IsNullOrEmpty(pid))
                {
                    productId = int.Parse(pid, System.Globalization.NumberStyles.HexNumber);
                }
            }

            return productId;
        }

        /// <summary>
        /// This method will load the attributes from the usb device and the symbolic name into the returned dictionary.
        /// </summary>
        /// <param name="symbolicName">the symbolicName to extract the attributes from</param>
        /// <param name="usbDevice">the usb device to read the device id from; opened from the symbolic name when null.</param>
        /// <returns>The populated dictionary with the device's and symbolic name's attributes</returns>
        public Dictionary<String, String> LoadDeviceIdMap(String symbolicName, UsbDevice? usbDevice = null)
        {
            Dictionary<String, String> map = [];

            AddSymbolicNameAttributesToMap(symbolicName, ref map);

            String deviceId = String.Empty;
            // Any failure to open the device or read it leaves deviceId empty, so the map holds
            // only the symbolic-name attributes.
            try
            {
                if (usbDevice == null)
                {
                    // A device opened here is disposed here, while a device passed in by the
                    // caller stays open after this method returns.
                    using (usbDevice = new UsbDevice(symbolicName))
                    {
                        usbDevice.Open();
                        deviceId = usbDevice.GetDeviceIdString();
                    }
                }
                else
                {
                    usbDevice.Open();
                    deviceId = usbDevice.GetDeviceIdString();
                }
            }
            catch (Exception) { }

            // Device-ID values are added after the symbolic-name values, so a serial number read
            // from the device replaces the one parsed from the name.
            AddDeviceIdArtributesToMap(deviceId, ref map);

            // Card printers of this kind report an encoded integer serial number, which is
            // rewritten into readable form.
            if (IsZMotifPrinter(map))
            {
                map["SERIAL_NUMBER"] = DecodeZmotifSerialNumber(map["SERIAL_NUMBER"]);
            }

            return map;
        }

        /// <summary>
        /// This method loads the printer map for a printer. For printers that are not card printers the serial number is queried from the connection.
        /// </summary>
        /// <param name="symbolicName">the symbolic name of a printer</param>
        /// <param name="connection">the connection to query for the serial number</param>
        /// <returns>The populated dictionary with the printer's attributes</returns>
        public Dictionary<String, String> LoadDeviceIdMap(String symbolicName, Connection connection)
        {
            Dictionary<String, String> map = LoadDeviceIdMap(symbolicName);

            // Card printers are not queried over SGD, and the serial from the device ID or
            // symbolic name is kept for them.
            if (!IsCardPrinter(map))
            {
                try
                {
                    String serialNo = SGD.GET("device.unique_id", connection);
                    // An empty reply or a connection failure leaves the serial number that was
                    // found earlier.
                    if (!String.IsNullOrEmpty(serialNo))
                    {
                        map["SERIAL_NUMBER"] = serialNo;
                    }
                }
                catch (ConnectionException) { }
            }
            return map;
        }

        /// <summary>
        /// Determine if a printer is a card printer
        /// </summary>
        /// <param name="connectionAttributes">the connection attributes</param>
        /// <returns>true if it is a card printer; otherwise false</returns>
        public bool IsCardPrinter(Dictionary<String, String> connectionAttributes)
        {
            bool cardPrinter = false;

            try
            {
                String printerCmdId = "";
                if (connectionAttributes.ContainsKey("CMD"))
                {
                    printerCmdId = connectionAttributes["CMD"];
                }

                if (connectionAttributes.ContainsKey("MFG"))
                {
                    String mfgName = connectionAttributes["MFG"].ToLower();
                    // A card printer is recognised by "card" in the manufacturer name, but only
                    // when the MFG key is present.
                    if (mfgName.Contains("card") || IsCardPrinterCmdId(printerCmdId))
                    {
                        cardPrinter = true;
                    }
                }
            }
            catch { }

            return cardPrinter;
        }

        private Boolean IsCardPrinterCmdId(String cmd)
        {
            bool isCardPrinterCommand = false;

            if (!String.IsNullOrEmpty(cmd) && cardCommandIdValues.Contains(cmd.ToLower()))
            {
                isCardPrinterCommand = true;
            }

            return isCardPrinterCommand;
        }

        /// <summary>
        /// Determine if a printer that is discovered is a ZMotif printer or not
        /// </summary>
        /// <param name="connectionAttributes">the connection attributes</param>
        /// <returns>true if it is a ZMotif printer; otherwise false</returns>
        public Boolean IsZMotifPrinter(Dictionary<String, String> connectionAttributes)
        {
            Boolean ismZMotif = false;
            String printerCmdId = "";
            if (connectionAttributes.ContainsKey("CMD"))
            {
                printerCmdId = connectionAttributes["CMD"];
            }

            if (connectionAttributes.ContainsKey("MFG"))
            {
                String mfgName = connectionAttributes["MFG"].ToLower();

                // The CMD value is checked only when MFG is also present.
                if (mfgName.Trim().Equals("zebra digital card printer") || printerCmdId.Equals("zmotif", StringComparison.OrdinalIgnoreCase))
                {
                    ismZMotif = true;
                }
            }
            return ismZMotif;
        }

        /// <summary>
        /// Decodes a serialized number from a ZMotif printer.
        /// </summary>
        public String DecodeZmotifSerialNumber(String serialNumber)
        {
            StringBuilder printerModel = new StringBuilder();

            int encodedSerialNumber;
            try
            {
                // A serial number that does not parse as an integer is returned unchanged.
                encodedSerialNumber = int.Parse(serialNumber, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return serialNumber;
            }

            StringBuilder serialNumberBit = new StringBuilder();
            // Align for 7 bits model number
            for (int i = 31; i >= 25; i--)
            {
                // Bits are read from the most significant end, so the string spells the 7-bit
                // field in binary order; a negative int still yields its top bits here.
                serialNumberBit.Append(Convert.ToString((encodedSerialNumber >> i) & 1, 2));
            }
            int modelNumber = Convert.ToInt32(serialNumberBit.ToString(), 2);

            switch (modelNumber)
            {
                case 1: // Z6A
                    printerModel.Append("06A");
                    break;
                case 2: // Z6C
                    printerModel.Append("06C");
                    break;
                case 3: // Z6J
                    printerModel.Append("06J");
                    break;
                case 4: // Z10A
                    printerModel.Append("10A");
                    break;
                case 5: // Z10C
                    printerModel.Append("10C");
                    break;
                case 6: // Z10J
                    printerModel.Append("10J");
                    break;
                case 7: // Z12A
                    printerModel.Append("12A");
                    break;
                case 8: // Z12C
                    printerModel.Append("12C");
                    break;
                case 9: // Z12J
                    printerModel.Append("12J");
                    break;
                case 10: // Z9J
                    printerModel.Append("Z9J");
                    break;
                // For ZC1J
                case 11:
                    printerModel.Append("C1J");
                    break;
                // for ZC3J
                case 12:
                    printerModel.Append("C3J");
                    break;
                // An unknown model number returns the raw serial number instead of a partly
                // decoded one.
                default:
                    return serialNumber;
            }

            // 6 bits month
            serialNumberBit = new StringBuilder();
            for (int i = 24; i >= 19; i--)
            {
                serialNumberBit.Append(Convert.ToString((encodedSerialNumber >> i) & 1, 2));
            }

            int monthFromBit = Convert.ToInt32(serialNumberBit.ToString(), 2);

            // The month and day are padded to two digits, but a 6-bit field can reach 63.
            if (monthFromBit < 10)
            {
                printerModel.Append("0");
            }

            printerModel = printerModel.Append(Convert.ToString(monthFromBit, CultureInfo.CurrentCulture));

            // Align to 6 bits day
            serialNumberBit = new StringBuilder();
            for (int i = 18; i >= 13; i--)
            {
                serialNumberBit.Append(Convert.ToString((encodedSerialNumber >> i) & 1, 2));
            }

            int dayFromBit = Convert.ToInt32(serialNumberBit.ToString(), 2);
            if (dayFromBit < 10)
            {
                printerModel.Append("0");
            }

            printerModel = printerModel.Append(Convert.ToString(dayFromBit, CultureInfo.CurrentCulture));

            // Align for 13 bits counter
            serialNumberBit = new StringBuilder();
            for (int i = 12; i >= 0; i--)
            {
                serialNumberBit.Append(Convert.ToString((encodedSerialNumber >> i) & 1, 2));
            }

            int lotsNumberFromBit = Convert.ToInt32(serialNumberBit.ToString(), 2);

            // A fixed "0" is written before the counter, and the counter is then left-padded to at
            // least four digits, so 42 becomes "00042" in total.
            printerModel.Append("0");

            String tempLotsNumberFromBit = Convert.ToString(lotsNumberFromBit, CultureInfo.CurrentCulture);
            for (int i = tempLotsNumberFromBit.Length; i < 4; i++)
            {
                printerModel.Append("0");
            }
            printerModel.Append(tempLotsNumberFromBit);

            return printerModel.ToString();
        }

        /// <summary>
        /// Extracts the attributes from the symbolic name (for most cases at least) and adds them to the dictionary
        /// </summary>
        /// <param name="symbolicName">The symbolic name to extract the attributes from</param>
        /// <param name="map">The map to store the symbolic name attributes in</param>
        private void AddSymbolicNameAttributesToMap(String symbolicName, ref Dictionary<String, String> map)
        {
            String serialNumber = GetSerialNumberFromSymbolicName(symbolicName);
            String productId = GetProductId(symbolicName);

            map.Add("SERIAL_NUMBER", serialNumber);
            map.Add("ADDRESS", symbolicName);

            map.Add("pid", productId);
            map.Add("vid", GetVendorId(symbolicName));
        }

        /// <summary>
        /// Parses the serial number from the given symbolic name
        /// </summary>
        /// <param name="symbolicName">the symbolic name to extract the serial number from</param>
        /// <returns>The serial number</returns>
        private String GetSerialNumberFromSymbolicName(String symbolicName)
        {
            String serialNumber = String.Empty;

            if (!String.IsNullOrEmpty(symbolicName) && symbolicName.Length > 8)
            {
                // The search for '#' begins at index 8 so that the serial is taken from between
                // the next two '#' characters; the text between them is returned as the serial
                // number.
                int serialStart = symbolicName.IndexOf("#", 8);
                int serialEnd = symbolicName.IndexOf("#", serialStart + 1);

                // When there is no first '#', serialStart is -1, and the second search then starts
                // at index 0.
                if (serialStart > -1 && serialEnd > 0)
                {
                    serialNumber = symbolicName.Substring(serialStart + 1, serialEnd - (serialStart + 1));
                }
            }

            return serialNumber;
        }

        /// <summary>
        /// Parses the usb product id from the given symbolic name
        /// </summary>
        /// <param name="symbolicName">the symbolic name to extract the usb product id from</param>
        /// <returns>The usb product id</returns>
        private String GetProductId(String symbolicName)
        {
            String productId = String.Empty;

            if (!String.IsNullOrEmpty(symbolicName))
            {
                // The search is case-sensitive, so only lower-case "pid_" is found; the four
                // characters after it are taken as the product ID.
                int productIndex = symbolicName.IndexOf("pid_");

                if (productIndex != -1)
                {
                    productIndex += 4;
                    int productEnd = productIndex + 4;

                    // Substring throws when fewer than four characters follow "pid_".
                    productId = symbolicName.Substring(productIndex, productEnd - productIndex);
                }
            }

            return productId;
        }

        /// <summary>
        /// Parses the vendor id from the given symbolic name
        /// </summary>
        /// <param name="symbolicName">The symbolic name to extract the vendor id from</param>
        /// <returns>The vendor id</returns>
        private String GetVendorId(String symbolicName)
        {
            String vendorId = String.Empty;

            if (!String.IsNullOrEmpty(symbolicName))
            {
                int vendorIndex = symbolicName.IndexOf("vid_");

                if (vendorIndex != -1)
                {
                    vendorIndex += 4;
                    int vendorEnd = vendorIndex + 4;
                    // The four characters after "vid_" are taken as the vendor ID, and Substring
                    // throws when the name ends sooner.
                    vendorId = symbolicName.Substring(vendorIndex, vendorEnd - vendorIndex);
                }
            }

            return vendorId;
        }

        /// <summary>
        /// adds the deviceId attributes to the map
        /// </summary>
        /// <param name="deviceId">the device Id to extract keys/values from</param>
        /// <param name="map">the map to store the deviceId attributes in</param>
        public void AddDeviceIdArtributesToMap(String deviceId, ref Dictionary<String, String> map)
        {
            // Device-ID text is made of KEY:VALUE pairs separated by semicolons. Keys are matched
            // case-sensitively, and each key alias is stored under one map key.
            String[] attributes = deviceId.Split([';'], StringSplitOptions.RemoveEmptyEntries);

            foreach (String att in attributes)
            {
                // Only the part before a second colon is kept as the value, so any value
                // containing ':' is cut short.
                String[] keyAndValue = att.Split(':');
                if (keyAndValue.Length > 1)
                {
                    String key = keyAndValue[0];
                    String value = keyAndValue[1].Trim();
                    // Keys that are not listed here are ignored, and a later duplicate key
                    // replaces an earlier one.
                    switch (key)
                    {
                        case "MANUFACTURER":
                        case "MFG":
                            if (map.ContainsKey("MFG"))
                            {
                                map["MFG"] = value;
                            }
                            else
                            {
                                map.Add("MFG", value);
                            }
                            break;
                        case "MDL":
                        case "MODEL":
                            if (map.ContainsKey("MODEL"))
                            {
                                map["MODEL"] = value;
                            }
                            else
                            {
                                map.Add("MODEL", value);
                            }
                            break;
                        case "CMD":
                        case "COMMAND SET":
                            if (map.ContainsKey("CMD"))
                            {
                                map["CMD"] = value;
                            }
                            else
                            {
                                map.Add("CMD", value);
                            }
                            break;
                        case "SERIAL NUMBER":
                        case "SN":
                            if (map.ContainsKey("SERIAL_NUMBER"))
                            {
                                map["SERIAL_NUMBER"] = value;
                            }
                            else
                            {
                                map.Add("SERIAL_NUMBER", value);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This class is the default DeviceFilter for the UsbDiscoverer. Adds all printers enumerated.
        /// </summary>
        private class DeviceFilterImpl : DiscoveredPrinterFilter
        {
            /// <summary>
            /// Always returns true. All printers are valid for this discoverer.
            /// </summary>
            /// <param name="discoveredPrinter">The discovered printer to test adding.</param>
            /// <returns>Always true</returns>
            public bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter)
            {
                return true;
            }
        }
    }
}
