namespace Zebra.Sdk.Comm.Usb.Driver {
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Runtime.InteropServices;
    using System.Management;
    using System.Diagnostics;
    using System.Collections.Generic;
    using Zebra.Sdk.Comm.Usb.Driver.Internal;

    /// <summary>
    /// Internal class.
    /// </summary>
    internal class UsbDeviceDriver : IDisposable {

        /// <summary>
        /// Number of bytes in the driver's magic string.
        /// </summary>
        private const int MAGIC_SIZE = 9;

        /// <summary>
        /// Size of the buffer used to read from the printer.
        /// </summary>
        private const int READ_BUFFER_SIZE = 4096;

        /// <summary>
        /// Magic string of the 32 bit driver.
        /// </summary>
        private const string MAGIC_STRING = "NICELabel";

        /// <summary>
        /// Magic string of the 64 bit driver.
        /// </summary>
        private const string MAGIC_STRING_64 = "NICELbl64";

        /// <summary>
        /// List of the printers opened through this instance.
        /// </summary>
        private readonly OpenPrinters openPrinters = new OpenPrinters();

        /// <summary>
        /// Support Function for GetZebraPrinters
        /// </summary>
        internal static List<string> GetZebraPrinters() {
            // Entries are bare printer names, the same names that OpenPrinter and the send and
            // read methods take.
            return GetZebraPrinterNames(true);
        }

        /// <summary>
        /// Support Function for GetZebraPrinters
        /// </summary>
        internal static List<string> GetZebraPrintersWithDriverAndPortNames() {
            // Each entry has the form
            // "&&&DRIVERNAME:<driver>&&&PORTNAMES:<ports>&&&PRINTERNAME:<name>".
            return GetZebraPrinterNames(false);
        }

        /// <summary>
        /// Opens the printer specified, or reuses it if it is already open.
        /// </summary>
        internal bool OpenPrinter(string printerName) {
            // Each instance has its own map. A name already in it counts as open, and no second
            // handle is opened.
            if (openPrinters.Get(printerName) != null) {
                return true;
            }
            // The wrapper only stores the name. The handle comes from Open, so a failed Open
            // leaves nothing in the map.
            ZebraPrinter printerRef = new ZebraEuroPlusDriverWrapper(printerName);

            if (printerRef != null) {
                if (printerRef.Open()) {
                    openPrinters.Add(printerName, printerRef);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Close the printer specified.
        /// </summary>
        internal bool ClosePrinter(string printerName) {
            // Returns false for a null or empty name or for a name that is not open. The handle is
            // closed before the entry is removed.
            bool returnValue = false;
            if (!string.IsNullOrEmpty(printerName)) {
                ZebraPrinter printerRef = openPrinters.Get(printerName);
                if (printerRef != null) {
                    printerRef.Close();
                    openPrinters.Remove(printerName);
                    returnValue = true;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Support Function for Send
        /// </summary>
        internal int SendToPrinter(string printerName, string dataToWrite) {

            // Returns 0 for an empty name or text, or for a printer that is not open. Otherwise it
            // returns the count reported by the wrapper.
            int returnValue = 0;
            if (!string.IsNullOrEmpty(printerName)
                && !string.IsNullOrEmpty(dataToWrite)) {
                ZebraPrinter printerRef = openPrinters.Get(printerName);
                if (printerRef != null) {
                    // The text is sent as UTF-8, so a non-ASCII character takes more than one
                    // byte.
                    byte[] data = Encoding.UTF8.GetBytes(dataToWrite);
                    if (data != null) {
                        returnValue = printerRef.WriteDataToPrinter(data, data.Length);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Support Function for Send
        /// </summary>
        internal int SendBinaryDataToPrinter(string printerName, byte[] dataToWrite) {
            // Follows the same rules as SendToPrinter, but the bytes are passed unchanged.
            int returnValue = 0;
            if (!string.IsNullOrEmpty(printerName) && dataToWrite != null && dataToWrite.Length > 0) {
                ZebraPrinter printerRef = openPrinters.Get(printerName);
                if (printerRef != null) {
                    returnValue = printerRef.WriteDataToPrinter(dataToWrite, dataToWrite.Length);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Support Function for Send
        /// </summary>
        internal bool SendFileToPrinter(string printerName, string fileName) {
            // Returns false for empty arguments or a printer that is not open.
            bool returnValue = false;
            if (!string.IsNullOrEmpty(printerName) && !string.IsNullOrEmpty(fileName)) {
                ZebraPrinter printerRef = openPrinters.Get(printerName);
                if (printerRef != null) {
                    returnValue = printerRef.SendFileToPrinter(fileName);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Support Function for FetchFromPrinter
        /// </summary>
        internal string GetFromPrinter(string printerName) {
            // A single read of at most READ_BUFFER_SIZE (4096) bytes. Returns an empty string when
            // the printer is not open or nothing was read.
            string returnValue = string.Empty;
            if (!string.IsNullOrEmpty(printerName)) {
                ZebraPrinter printerRef = openPrinters.Get(printerName);
                if (printerRef != null) {
                    byte[] results = new byte[READ_BUFFER_SIZE];
                    int numberOfBytesRead = printerRef.ReadDataFromPrinter(ref results, READ_BUFFER_SIZE);
                    // The bounds check keeps the decode inside the buffer.
                    if (numberOfBytesRead > 0 && numberOfBytesRead <= READ_BUFFER_SIZE) {
                        returnValue = Encoding.UTF8.GetString(results, 0, numberOfBytesRead);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Support Function for FetchFromPrinter
        /// </summary>
        internal byte[] GetBinaryDataFromPrinter(string printerName) {
            // Returns null for an empty name or a printer that is not open. Otherwise it returns
            // an array sized to the bytes read, which is empty when nothing was read.
            byte[] returnValue = null;
            if (!string.IsNullOrEmpty(printerName)) {
                ZebraPrinter printerRef = openPrinters.Get(printerName);
                if (printerRef != null) {
                    byte[] results = new byte[READ_BUFFER_SIZE];
                    int numberOfBytesRead = printerRef.ReadDataFromPrinter(ref results, READ_BUFFER_SIZE);
                    returnValue = new byte[numberOfBytesRead];
                    if (numberOfBytesRead > 0 && numberOfBytesRead <= READ_BUFFER_SIZE) {
                        Array.Copy(results, 0, returnValue, 0, numberOfBytesRead);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Lists the installed printers that use a ZebraDesigner driver.
        /// </summary>
        /// <returns> The printer names, or entries with driver, port and printer names.</returns>
        private static List<string> GetZebraPrinterNames(bool printerNamesOnly) {
            List<string> returnValue = new List<string>();
            // Win32_Printer lists every installed printer, whatever its driver.
            using (var searcher = new ManagementObjectSearcher("SELECT DriverName, PortName, Name FROM Win32_Printer")) {
                using (var collection = searcher.Get()) {
                    foreach(var printerInfo in collection) {
                        string driverName = (string) printerInfo.GetPropertyValue("DriverName");
                        string portNames = (string) printerInfo.GetPropertyValue("PortName");
                        string name = (string) printerInfo.GetPropertyValue("Name");
                        // A patcher context is created for each printer and released before the
                        // next one.
                        using (var epPatcherWrapper = new EPPatcherWrapper(name)) {
                            if (epPatcherWrapper != null) {
                                // The printer name is passed here, and IsZebraDesignerDriver opens
                                // the printer by that name.
                                if (IsZebraDesignerDriver(name)) {
                                    if (printerNamesOnly) { 
                                        returnValue.Add(name);
                                    } else {
                                        // Example:
                                        // "&&&DRIVERNAME:D&&&PORTNAMES:USB001&&&PRINTERNAME:P".
                                        string printerListEntry = "&&&DRIVERNAME:" + driverName +
                                              "&&&PORTNAMES:" + portNames +
                                              "&&&PRINTERNAME:" + name;
                                        returnValue.Add(printerListEntry);
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Checks to see if the driver is a ZebraDesigner2 Driver
        /// </summary>
        /// <returns> True if it is a ZebraDesigner driver. False if it is not.</returns>
        private static bool IsZebraDesignerDriver(string driverName) {

            // Reads PRINTER_INFO_2 and looks for either magic string in the 9 bytes that end the
            // DEVMODE driver-private data. Any exception yields false.
            bool returnValue = false;
            IntPtr printerHandle = IntPtr.Zero;
            IntPtr pInfo = IntPtr.Zero;

            try {
                NativeMethods.PRINTER_DEFAULTS printerDefaults = new NativeMethods.PRINTER_DEFAULTS {
                    DesiredAccess = 0xF000C
                };
                printerHandle = default(IntPtr);
                bool openResult = NativeMethods.OpenPrinter(driverName, out printerHandle, ref printerDefaults);
                if (openResult) {
                    uint cbNeeded;
                    IntPtr nulVal = IntPtr.Zero;
                    // With a null buffer and size 0, this call only reports the needed size in
                    // cbNeeded. The second call fills the buffer.
                    NativeMethods.GetPrinter(printerHandle, 2, nulVal, 0, out cbNeeded);
                    pInfo = Marshal.AllocCoTaskMem((int) cbNeeded);
                    NativeMethods.GetPrinter(printerHandle, 2, pInfo, cbNeeded, out cbNeeded);

                    NativeMethods.PRINTER_INFO_2 printerInfo;
                    printerInfo = default(NativeMethods.PRINTER_INFO_2);
                    // The offset computation below relies on pDevMode pointing inside this same
                    // buffer.
                    printerInfo = (NativeMethods.PRINTER_INFO_2) Marshal.PtrToStructure(pInfo, typeof(NativeMethods.PRINTER_INFO_2));

                    IntPtr pDevModePtr = printerInfo.pDevMode;

                    NativeMethods.DEVMODE devMode;
                    devMode = default(NativeMethods.DEVMODE);
                    devMode = (NativeMethods.DEVMODE) Marshal.PtrToStructure(pDevModePtr, typeof(NativeMethods.DEVMODE));

                    // The whole buffer is copied so the magic bytes can be read by offset.
                    byte[] printerInfoBytes = new byte[cbNeeded];
                    Marshal.Copy(pInfo, printerInfoBytes, 0, (int) cbNeeded);

                    int magicStringOffset = (int) GetMagicStringOffset(pInfo, pDevModePtr, devMode);

                    // Both magic strings are 9 characters, matching MAGIC_SIZE. The match ignores
                    // case.
                    String magicString = Encoding.UTF8.GetString(printerInfoBytes, magicStringOffset, MAGIC_SIZE);

                    if (Regex.IsMatch(magicString, MAGIC_STRING + "|" + MAGIC_STRING_64, RegexOptions.IgnoreCase)) {
                        returnValue = true;
                    }
                }
            } catch (Exception e) {
                // Errors, such as an offset outside the buffer, go only to debug output and make
                // the result false.
                System.Diagnostics.Debug.WriteLine(e.ToString());
            } finally {
                // These run even when OpenPrinter failed, in which case pInfo is still zero.
                Marshal.FreeCoTaskMem(pInfo);
                NativeMethods.ClosePrinter(printerHandle);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the byte offset from the start of the PRINTER_INFO_2 buffer. Example: DEVMODE
        /// 200 bytes after pInfo, dmSize 220 and dmDriverExtra 100 give an end at 520, so the magic
        /// starts at 511.
        /// </summary>
        private static long GetMagicStringOffset(IntPtr pInfoPtr, IntPtr pDevModePtr, NativeMethods.DEVMODE devMode) {
            long pInfoAddress = 0;
            long pDevModePtrAddress = 0;
            // The conversion width follows the pointer size. On a 64-bit process ToInt32 would
            // overflow for high addresses.
            if (IntPtr.Size == 4) {
                pInfoAddress = pInfoPtr.ToInt32();
                pDevModePtrAddress = pDevModePtr.ToInt32();
            } else if (IntPtr.Size == 8) {
                pInfoAddress = pInfoPtr.ToInt64();
                pDevModePtrAddress = pDevModePtr.ToInt64();
            }

            // this is the size of the PRINTER_INFO_2 class
            long printerInfoStructSize = pDevModePtrAddress - pInfoAddress;

            // the first byte after the DEVMODE structure and its driver extra data
            long magicStringLocation = printerInfoStructSize + devMode.dmSize + devMode.dmDriverExtra;

            // the MAGIC STRING is read from the last MAGIC_SIZE bytes before that location
            long firstMagicStringByteOffset = magicStringLocation - MAGIC_SIZE;


            return firstMagicStringByteOffset;
        }

        #region IDisposable Support
        /// <summary>
        /// To detect if this object has been disposed is called.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls.

        /// <summary>
        /// Called when process is disposed of.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // This closes only the printers opened through this instance; other instances keep
            // theirs.
            if (!disposedValue) {
                if (disposing) {
                    if (openPrinters != null) {
                        openPrinters.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalize the instance of the UsbDeviceDriver class
        /// </summary>
        ~UsbDeviceDriver() {
            // The finalizer passes false, so it leaves the map untouched.
            Dispose(false);
        }

        /// <summary>
        /// Dispose the instance of the UsbDeviceDriver class
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
