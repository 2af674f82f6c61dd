/*
 * Finds attached USB printers and builds attribute maps for them. EnumeratePrinters walks the
 * symbolic names from UsbDevice.EnumeratePrinters and wraps each in a DiscoveredUsbPrinter. It
 * keeps a printer only if its vid/pid or manufacturer passes LoadZebraPrintersIntoArray and the
 * filter accepts it. LoadDeviceIdMap fills SERIAL_NUMBER, ADDRESS, pid and vid from the symbolic
 * name, then overlays MFG, MODEL, CMD and SERIAL_NUMBER parsed from the device ID string. It
 * finally rewrites a ZMotif serial into text form. The Connection overload further replaces the
 * serial with one read over SGD for non-card printers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using Zebra.Sdk.Comm.Usb.Direct;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;

namespace Zebra.Sdk.Comm.Internal
{
    class UsbUtils
    {
        /// <summary>
        /// Compared with the vid attribute after hex parsing. A match sends a device down the
        /// product-id path in LoadZebraPrintersIntoArray.
        /// </summary>
        private const int ZEBRA_USB_VID = 0x0A5F;
        /// <summary>
        /// Product ids dropped even when the vendor id matches; for such devices the manufacturer
        /// check is never tried.
        /// </summary>
        private static readonly List<int> ZEBRA_PID_EXCLUSION_LIST = new List<int>() { 0xF6, 0x05C, 0x050 };
        /// <summary>
        /// Lowercase CMD values that mark a card printer. The CMD value is lowercased before the
        /// lookup.
        /// </summary>
        private static readonly List<string> cardCommandIdValues = new List<string>() { "zmotif" };


        public List<DiscoveredUsbPrinter> EnumeratePrinters()
        {
            return EnumeratePrinters(null);
        }

        public List<DiscoveredUsbPrinter> EnumeratePrinters(DiscoveredPrinterFilter deviceFilter)
        {

            try
            {
                if (deviceFilter == null)
                {
                    // The default filter accepts every printer, so a null filter means no
                    // filtering.
                    deviceFilter = new DeviceFilterImpl();
                }

                List<DiscoveredUsbPrinter> discoveredPrinters = new List<DiscoveredUsbPrinter>();

                List<string> enumeratedPrinters = UsbDevice.EnumeratePrinters();
                if (enumeratedPrinters.Count > 0)
                {
                    for (int i = 0; i < enumeratedPrinters.Count; i++)
                    {
                        string symbolicName = enumeratedPrinters[i];
                        // Names are tested one at a time, and kept printers stay in enumeration
                        // order.
                        DiscoveredUsbPrinter discoveredPrinter = GetDiscoveredPrinter(symbolicName);
                        LoadZebraPrintersIntoArray(ref discoveredPrinters, discoveredPrinter, deviceFilter);
                    }
                }

                return discoveredPrinters;
            }
            catch (ArgumentException e)
            {
                // Bad input, such as a FormatException from a non-hex vid or pid in GetVendorId or
                // GetProductId, reaches callers as ConnectionException with the original exception
                // inside.
                throw new ConnectionException(e.Message, e);
            }
            catch (FormatException e)
            {
                throw new ConnectionException(e.Message, e);
            }
            catch (OutOfMemoryException e)
            {
                throw new ConnectionException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        protected DiscoveredUsbPrinter GetDiscoveredPrinter(string symbolicName)
        {
            return new DiscoveredUsbPrinter(symbolicName);
        }

        protected void LoadZebraPrintersIntoArray(ref List<DiscoveredUsbPrinter> discoPrinters, DiscoveredUsbPrinter discoPrinter, DiscoveredPrinterFilter deviceFilter)
        {
            Dictionary<string, string> attributes = discoPrinter.DiscoveryDataMap;
            // The vendor-id test wins: a vid equal to ZEBRA_USB_VID is judged only by product id
            // and filter, and the MFG branch runs only for other vendors. With a null filter
            // nothing is added.
            if (this.GetVendorId(attributes) == ZEBRA_USB_VID)
            {
                if (!ZEBRA_PID_EXCLUSION_LIST.Contains(this.GetProductId(attributes)))
                {
                    if (deviceFilter != null && deviceFilter.ShouldAddPrinter(discoPrinter))
                    {
                        discoPrinters.Add(discoPrinter);
                    }
                }
            }
            else if (attributes.ContainsKey("MFG"))
            {
                // Trim and ToLower ignore case and surrounding spaces, so " Zebra Technologies "
                // matches. Any other manufacturer is skipped.
                switch (attributes["MFG"].Trim().ToLower())
                {
                    case "zebra":
                    case "zebra technologies":
                    case "zebra card printer":
                    case "zebra digital card printer":
                        if (deviceFilter != null && deviceFilter.ShouldAddPrinter(discoPrinter))
                        {
                            discoPrinters.Add(discoPrinter);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the hex vid text stored from the symbolic name, so "0a5f" gives 0x0A5F. A missing
        /// or empty value gives 0, which never equals ZEBRA_USB_VID.
        /// </summary>
        private int GetVendorId(Dictionary<string, string> map)
        {
            int vendorId = 0;
            if (map.ContainsKey("vid"))
            {
                string vid = map["vid"];
                if (!string.IsNullOrEmpty(vid))
                {
                    vendorId = int.Parse(vid, NumberStyles.HexNumber);
                }
            }
            return vendorId;
        }

        /// <summary>
        /// Same as GetVendorId but for pid. 0 is not in the exclusion list, so a missing pid
        /// excludes nothing.
        /// </summary>
        private int GetProductId(Dictionary<string, string> map)
        {
            int productId = 0;
            if (map.ContainsKey("pid"))
            {
                string pid = map["pid"];
                if (!string.IsNullOrEmpty(pid))
                {
                    productId = int.Parse(pid, NumberStyles.HexNumber);
                }
            }
            return productId;
        }

        public Dictionary<string, string> LoadDeviceIdMap(string symbolicName, UsbDevice usbDevice = null)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            // Symbolic-name attributes go in first so the device ID string can override them. This
            // also guarantees SERIAL_NUMBER exists when the ZMotif decode reads it.
            AddSymbolicNameAttributesToMap(symbolicName, ref map);

            string deviceId = string.Empty;
            try
            {
                // With no device supplied, one is created and disposed here. A supplied device is
                // opened but left for the caller to dispose.
                if (usbDevice == null)
                {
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
            catch (Exception ex)
            {
                // Any open or read failure leaves deviceId empty, so the map keeps only the
                // symbolic-name attributes instead of throwing.
                Debug.WriteLine(ex.ToString());
            }

            AddDeviceIdArtributesToMap(deviceId, ref map);

            if (IsZMotifPrinter(map))
            {
                map["SERIAL_NUMBER"] = DecodeZmotifSerialNumber(map["SERIAL_NUMBER"]);
            }

            return map;
        }

        /// <summary>
        /// Starts from the one-argument overload, which opens its own UsbDevice. For printers
        /// IsCardPrinter rejects, it reads device.unique_id over the given connection and uses it
        /// as SERIAL_NUMBER when non-empty. Connection errors keep the earlier serial.
        /// </summary>
        public Dictionary<string, string> LoadDeviceIdMap(string symbolicName, Connection connection)
        {
            Dictionary<string, string> map = LoadDeviceIdMap(symbolicName);
            if (!IsCardPrinter(map))
            {
                try
                {
                    string serialNumber = SGD.GET("device.unique_id", connection);
                    if (!string.IsNullOrEmpty(serialNumber))
                    {
                        map["SERIAL_NUMBER"] = serialNumber;
                    }
                }
                catch (ConnectionException) { }
            }
            return map;
        }

        /// <summary>
        /// True only when an MFG entry exists and either it contains "card" in any case or CMD is
        /// in cardCommandIdValues. A CMD of zmotif without any MFG still gives false, as does any
        /// exception.
        /// </summary>
        public bool IsCardPrinter(Dictionary<string, string> connectionAttributes)
        {
            bool isCardPrinter = false; ;

            try
            {
                string cmd = "";

                if (connectionAttributes.ContainsKey("CMD"))
                {
                    cmd = connectionAttributes["CMD"];
                }

                if (connectionAttributes.ContainsKey("MFG"))
                {
                    string mfg = connectionAttributes["MFG"].ToLower();
                    if ((mfg.Contains("card")) || (IsCardPrinterCmdId(cmd)))
                    {
                        isCardPrinter = true;
                    }
                }
            }
            catch
            {
                // Do nothing
            }
            return isCardPrinter;
        }


        private bool IsCardPrinterCmdId(string cmd)
        {
            bool isCardPrinter = false;

            if (!string.IsNullOrEmpty(cmd))
            {
                if (cardCommandIdValues.Contains(cmd.ToLower()))
                {
                    isCardPrinter = true;
                }
            }
            return isCardPrinter;
        }

        /// <summary>
        /// Also needs an MFG entry. It is true when the trimmed, lowercased MFG equals "zebra
        /// digital card printer" or CMD equals zmotif ignoring case.
        /// </summary>
        public bool IsZMotifPrinter(Dictionary<string, string> connectionAttributes)
        {
            bool isZMotif = false;
            string cmd = "";

            if (connectionAttributes.ContainsKey("CMD"))
            {
                cmd = connectionAttributes["CMD"];
            }

            if (connectionAttributes.ContainsKey("MFG"))
            {
                string mfg = connectionAttributes["MFG"].ToLower();
                if ((mfg.Trim().Equals("zebra digital card printer")) || (cmd.Equals("zmotif", StringComparison.OrdinalIgnoreCase)))
                {
                    isZMotif = true;
                }
            }

            return isZMotif;
        }

        /// <summary>
        /// Reads the serial as a decimal int and slices bit fields from it, most significant bit
        /// first. Bits 31..25 pick the prefix from the table below, 24..19 the year, 18..13 the
        /// week and 12..0 the sequence. Text that is not a decimal int, or a type outside 1..12, is
        /// returned unchanged.
        /// </summary>
        public string DecodeZmotifSerialNumber(string serialNumber)
        {

            // Serial number format: 01AA123451234 (which is PRINTER_TYPE_NUMBER + YEAR + WEEK + 4 DIGIT SEQUENCE NUMBER)
            const int PRINTER_TYPE_POSTION = 31;
            const int PRINTER_TYPE_SIZE = 6;

            const int YEAR_POSTION = 24;
            const int YEAR_SIZE = 5;

            const int WEEK_POSTION = 18;
            const int WEEK_SIZE = 5;

            const int SEQUENCE_POSTION = 12;

            StringBuilder decodedSerial = new StringBuilder();
            int serialNumberInt;

            try
            {
                // Null, non-numeric text or a value beyond int range throws here, and the input is
                // returned as is.
                serialNumberInt = int.Parse(serialNumber, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return serialNumber;
            }

            // Compute the binary value of the printer's serial number
            StringBuilder serial = new StringBuilder();
            // The bound is inclusive, so seven bits are collected as a 0/1 string, which base-2
            // Convert.ToInt32 turns back into a number.
            for (int i = PRINTER_TYPE_POSTION; i >= (PRINTER_TYPE_POSTION - PRINTER_TYPE_SIZE); i--)
            {
                serial.Append(Convert.ToString((serialNumberInt >> i) & 1, 2));
            }

            // Set the Printer Type
            int printerType = Convert.ToInt32(serial.ToString(), 2);
            switch (printerType)
            {
                case 1:
                    decodedSerial.Append("06A");
                    break;
                case 2:
                    decodedSerial.Append("06C");
                    break;
                case 3:
                    decodedSerial.Append("06J");
                    break;
                case 4:
                    decodedSerial.Append("10A");
                    break;
                case 5:
                    decodedSerial.Append("10C");
                    break;
                case 6:
                    decodedSerial.Append("10J");
                    break;
                case 7:
                    decodedSerial.Append("12A");
                    break;
                case 8:
                    decodedSerial.Append("12C");
                    break;
                case 9:
                    decodedSerial.Append("12J");
                    break;
                case 10:
                    decodedSerial.Append("Z9J");
                    break;
                case 11:
                    decodedSerial.Append("C1J");
                    break;
                case 12:
                    decodedSerial.Append("C3J");
                    break;
                default:
                    return serialNumber; //Set the printer type integer back to the serial number if the serial number isn't of the expected "zMotif serial number" format
            }


            serial = new StringBuilder();
            // Six bits, 24 down to 19. Values under 10 get a leading zero, so 5 becomes "05".
            for (int i = YEAR_POSTION; i >= (YEAR_POSTION - YEAR_SIZE); i--)
            {
                serial.Append(Convert.ToString((serialNumberInt >> i) & 1, 2));
            }

            // Set the Year
            int decimalOfBinary = Convert.ToInt32(serial.ToString(), 2);
            if (decimalOfBinary < 10)
            {
                decodedSerial.Append("0");
            }
            decodedSerial = decodedSerial.Append(Convert.ToString(decimalOfBinary, CultureInfo.CurrentCulture));

            serial = new StringBuilder();
            // Six bits, 18 down to 13, padded to two digits the same way.
            for (int i = WEEK_POSTION; i >= (WEEK_POSTION - WEEK_SIZE); i--)
            {
                serial.Append(Convert.ToString((serialNumberInt >> i) & 1, 2));
            }

            // Set the Week
            decimalOfBinary = Convert.ToInt32(serial.ToString(), 2);
            if (decimalOfBinary < 10)
            {
                decodedSerial.Append("0");
            }
            decodedSerial = decodedSerial.Append(Convert.ToString(decimalOfBinary, CultureInfo.CurrentCulture));

            // The manufacturing site digit is not encoded in the serial number, so it is always 0.
            serial = new StringBuilder();
            // Thirteen bits, 12 down to 0, giving 0 to 8191. A literal "0" is written before the
            // sequence digits.
            for (int i = SEQUENCE_POSTION; i >= 0; i--)
            {
                serial.Append(Convert.ToString((serialNumberInt >> i) & 1, 2));
            }

            // Set the Sequence
            decimalOfBinary = Convert.ToInt32(serial.ToString(), 2);
            decodedSerial.Append("0");
            string sequenceString = Convert.ToString(decimalOfBinary, CultureInfo.CurrentCulture);

            // Pad the string to guarantee uniqueness
            int diff = sequenceString.Length;
            // Zero-pads to four digits, and 8191 has four, so the field is always four wide.
            // Example: the serial "36200490" holds type 1, year 5, week 3 and sequence 42, and
            // becomes 06A + 05 + 03 + 0 + 0042 = "06A050300042".
            while (diff < 4)
            {
                decodedSerial.Append("0");
                diff++;
            }

            // Add the sequence
            decodedSerial.Append(sequenceString);

            return decodedSerial.ToString();
        }

        private void AddSymbolicNameAttributesToMap(string symbolicName, ref Dictionary<string, string> map)
        {
            string serialNumber = GetSerialNumberFromSymbolicName(symbolicName);
            string productId = GetProductId(symbolicName);

            // Add on the fresh map puts each of the four keys in exactly once, even when its value
            // is empty.
            map.Add("SERIAL_NUMBER", serialNumber);
            map.Add("ADDRESS", symbolicName);
            map.Add("pid", productId);
            map.Add("vid", GetVendorId(symbolicName));
        }

        private string GetSerialNumberFromSymbolicName(string symbolicName)
        {
            string serialNum = string.Empty;
            if (!string.IsNullOrEmpty(symbolicName) && symbolicName.Length > 8)
            {
                int indexBeginSn = symbolicName.IndexOf("#", 8);
                int indexEndSn = symbolicName.IndexOf("#", indexBeginSn + 1);
                if ((indexBeginSn > -1) && (indexEndSn > 0))
                {
                    serialNum = symbolicName.Substring(indexBeginSn + 1, indexEndSn - (indexBeginSn + 1));
                }
            }
            return serialNum;
        }

        /// <summary>
        /// Takes the four characters after the first lowercase "pid_", so "pid_0100" gives "0100".
        /// The search is case-sensitive, so "PID_" yields an empty string.
        /// </summary>
        private string GetProductId(string symbolicName)
        {
            string pid = string.Empty;
            if (!string.IsNullOrEmpty(symbolicName))
            {
                int indexBeginPid = symbolicName.IndexOf("pid_");
                if (indexBeginPid != -1)
                {
                    indexBeginPid = indexBeginPid + 4;
                    int indexEndPid = indexBeginPid + 4;
                    pid = symbolicName.Substring(indexBeginPid, indexEndPid - indexBeginPid);
                }
            }
            return pid;
        }

        /// <summary>
        /// Takes the four characters after the first lowercase "vid_", so "vid_0a5f" gives "0a5f".
        /// Anything else yields empty.
        /// </summary>
        private string GetVendorId(string symbolicName)
        {
            string vid = string.Empty;
            if (!string.IsNullOrEmpty(symbolicName))
            {
                int indexBeginVid = symbolicName.IndexOf("vid_");
                if (indexBeginVid != -1)
                {
                    indexBeginVid = indexBeginVid + 4;
                    int indexEndVid = indexBeginVid + 4;
                    vid = symbolicName.Substring(indexBeginVid, indexEndVid - indexBeginVid);
                }
            }
            return vid;
        }

        public void AddDeviceIdArtributesToMap(string deviceId, ref Dictionary<string, string> map)
        {
            // Splits on ';' and each pair on ':', using the name before the first colon and the
            // trimmed text up to any second colon as the value. Names match exactly and untrimmed,
            // and unknown names are ignored. Example: "MFG:Zebra;CMD:ZPL;SN:X1;" sets MFG and CMD
            // and replaces SERIAL_NUMBER with "X1". An empty deviceId changes nothing.
            string[] fullAttributes = deviceId.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string attributePair in fullAttributes)
            {
                string[] attribute = attributePair.Split(new char[] { ':' });

                //There will be an empty line when string is returned from the printer, as it is ended with a semicolon (;)
                if (attribute.Length > 1)
                {
                    string attributeName = attribute[0];
                    string attributeValue = attribute[1].Trim();
                    switch (attributeName)
                    {
                        case "MANUFACTURER":
                        case "MFG":
                            if (map.ContainsKey("MFG"))
                            {
                                map["MFG"] = attributeValue;
                            }
                            else
                            {
                                map.Add("MFG", attributeValue);
                            }
                            break;
                        case "MODEL":
                        case "MDL":
                            if (map.ContainsKey("MODEL"))
                            {
                                map["MODEL"] = attributeValue;
                            }
                            else
                            {
                                map.Add("MODEL", attributeValue);
                            }
                            break;
                        case "COMMAND SET":
                        case "CMD":
                            if (map.ContainsKey("CMD"))
                            {
                                map["CMD"] = attributeValue;
                            }
                            else
                            {
                                map.Add("CMD", attributeValue);
                            }
                            break;
                        case "SN":
                        case "SERIAL NUMBER":
                            //Override the older SN attribute.  "Serial Number" is a more accurate description. 
                            //  Check for previous SN if one is present
                            if (map.ContainsKey("SERIAL_NUMBER"))
                            {
                                map["SERIAL_NUMBER"] = attributeValue;
                            }
                            else
                            {
                                map.Add("SERIAL_NUMBER", attributeValue);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Filter used when EnumeratePrinters receives null; it accepts every printer.
        /// </summary>
        private class DeviceFilterImpl : DiscoveredPrinterFilter
        {
            public bool ShouldAddPrinter(DiscoveredPrinter discoveredPrinter)
            {
                return true;
            }
        }
    }
}
