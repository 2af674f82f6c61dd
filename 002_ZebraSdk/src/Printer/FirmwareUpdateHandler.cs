namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Told how a firmware update goes: the bytes sent, the end of the download, and the printer
    /// coming back online with its new firmware.
    /// </summary>
    public abstract class FirmwareUpdateHandler : PrinterReconnectionHandler
    {
        /// <summary>
        /// <paramref name="bytesWritten"/> of the file's <paramref name="totalBytes"/> have been sent.
        /// </summary>
        public abstract void ProgressUpdate(int bytesWritten, int totalBytes);

        /// <summary>
        /// The whole file has been sent; the printer now installs it and restarts.
        /// </summary>
        public abstract void FirmwareDownloadComplete();

        /// <summary>
        /// The printer is back online: <paramref name="printer"/> is reached over the new connection
        /// and runs <paramref name="firmwareVersion"/>.
        /// </summary>
        public abstract void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion);
    }
}
