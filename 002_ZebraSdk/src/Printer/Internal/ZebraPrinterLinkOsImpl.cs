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
    }
}
