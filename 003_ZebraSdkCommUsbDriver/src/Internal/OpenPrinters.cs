namespace Zebra.Sdk.Comm.Usb.Driver.Internal {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Maintains a map of all the currently open printers. Specifically encapsulates a Map object.
    /// </summary>
    internal class OpenPrinters : IDisposable {

        /// <summary>
        /// A map of all the currently open printers.
        /// </summary>
        private Dictionary<String, ZebraPrinter> openPrinters;

        /// <summary>
        /// Used to provde synchronized access to the map.
        /// </summary>
        private Object mapAccessLock = new Object();

        /// <summary>
        /// To detect redundant calls to Dispose.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Explicit OpenPrinters (default) constructor.
        /// </summary>
        internal OpenPrinters() {
            // Keys compare by ordinal, case-sensitive string equality.
            openPrinters = new Dictionary<String, ZebraPrinter>();
        }

        /// <summary>
        /// Adds a printer with application assigned printer name to the map.
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="adapter"></param>
        internal void Add(String printerName, ZebraPrinter adapter) {
            // A null adapter, a name already present, or a call after Dispose leaves the map
            // unchanged.
            lock(mapAccessLock) {
                if(openPrinters != null && adapter != null) {
                    // Get takes the same lock, and C# lock is re-entrant on the owning thread.
                    if (Get(printerName) == null) {
                        openPrinters.Add(printerName, adapter);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an open printer 
        /// </summary>
        /// <param name="printerName">The name of the printer.</param>
        /// <returns></returns>
        internal ZebraPrinter Get(string printerName) {
            // Returns null for an unknown name or after Dispose. A null name throws
            // ArgumentNullException from the dictionary.
            lock (mapAccessLock) {
                ZebraPrinter printerRef = null;
                if (openPrinters != null) {
                    if (openPrinters.ContainsKey(printerName)) {
                        printerRef = openPrinters[printerName];
                    }

                }
                return printerRef;
            }
        }

        /// <summary>
        /// Removes a printer with the specified printer name from the map.
        /// </summary>
        /// <param name="printerName">printer to remove.</param>
        internal void Remove(String printerName) {
            // Only forgets the entry; closing the printer is left to the caller.
            lock(mapAccessLock) {
                if(openPrinters != null) {
                    if(openPrinters.ContainsKey(printerName)) {
                        openPrinters.Remove(printerName);
                    }
                }
            }
        }

        /// <summary>
        /// Called when process is disposed of.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            // Every printer is closed before the map is cleared. The map is then set to null, so
            // later Add, Get and Remove do nothing.
            if(!disposedValue) {
                if(disposing) {
                    if (openPrinters != null) {
                        foreach(var entry in openPrinters) {
                            entry.Value.Close();
                        }
                        openPrinters.Clear();
                        openPrinters = null;
                    }
                }        
                disposedValue = true;
            }       
        }

        /// <summary>
        /// Finalize the instance of the OpenPrinters class.
        /// </summary>
        ~OpenPrinters() {
            Dispose(false);
        }

        /// <summary>
        /// Dispose the instance of the OpenPrinters class.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
