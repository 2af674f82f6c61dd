namespace Zebra.Sdk.Comm.Usb.Driver.Internal {
    using System;

    /**
     * This class defines an abstract interface for 
     * communicating with a Zebra Printer
     */
    internal abstract class ZebraPrinter {

        /// <summary>
        /// Read and write return byte counts, with 0 on failure. Open only obtains a handle, and
        /// Close releases it.
        /// </summary>
        internal abstract bool Open();

        internal abstract void Close();

        internal abstract int ReadDataFromPrinter(ref byte[] data, int bytesToRead);

        internal abstract int WriteDataToPrinter(byte[] data, int bytesToWrite);

        internal abstract Boolean SendFileToPrinter(string fileName);

        internal abstract string GetPrinterLanguageType();

    }
}
