using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer.Internal
{
    /// <summary>
    /// A Link-OS printer over a connection.
    /// </summary>
    internal class ZebraPrinterLinkOsImpl : ZebraPrinterImpl, ZebraPrinterLinkOs
    {
        public ZebraPrinterLinkOsImpl(Connection connection, PrinterLanguage language, LinkOsInformation linkOsInformation)
            : base(connection, language)
        {
            LinkOsInformation = linkOsInformation;
        }

        /// <inheritdoc/>
        public LinkOsInformation LinkOsInformation { get; }

        /// <inheritdoc/>
        public void DownloadTtfFont(Stream sourceStream, string pathOnPrinter)
        {
            FontConverterZpl.SaveAsTtfPrinterFont(sourceStream, new PrinterConnectionOutputStream(Connection), pathOnPrinter);
        }

        /// <inheritdoc/>
        public void DownloadTteFont(Stream sourceStream, string pathOnPrinter)
        {
            FontConverterZpl.SaveAsTtePrinterFont(sourceStream, new PrinterConnectionOutputStream(Connection), pathOnPrinter);
        }

        /// <summary>
        /// Bytes of a firmware file sent at a time; each part is followed by a progress update.
        /// </summary>
        private static readonly int FIRMWARE_CHUNK_SIZE = 16 * 1024;

        /// <summary>
        /// The time, in milliseconds, the printer has to come back after a firmware update when the
        /// caller gives 0.
        /// </summary>
        private static readonly long DEFAULT_FIRMWARE_TIMEOUT = 180000;

        /// <inheritdoc/>
        public void UpdateFirmwareUnconditionally(string firmwareFilePath, long timeout, FirmwareUpdateHandler handler)
        {
            byte[] firmware = File.ReadAllBytes(firmwareFilePath);
            for (int written = 0; written < firmware.Length;)
            {
                int count = Math.Min(FIRMWARE_CHUNK_SIZE, firmware.Length - written);
                Connection.Write(firmware, written, count);
                written += count;
                handler.ProgressUpdate(written, firmware.Length);
            }
            handler.FirmwareDownloadComplete();
            Connection.GetConnectionReestablisher(timeout > 0 ? timeout : DEFAULT_FIRMWARE_TIMEOUT).ReestablishConnection(handler);
        }
    }
}
