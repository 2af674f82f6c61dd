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
    }
}
