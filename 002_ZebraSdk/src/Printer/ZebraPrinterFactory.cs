using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer.Internal;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// Makes printer objects for an open connection, asking the printer which control language it
    /// uses and whether it runs Link-OS.
    /// </summary>
    public static class ZebraPrinterFactory
    {
        /// <summary>
        /// Returns the printer on <paramref name="connection"/> (open), in the control language it
        /// reports in its "device.languages" setting.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        /// <exception cref="ZebraPrinterLanguageUnknownException">If the printer reports no known language.</exception>
        public static ZebraPrinter GetInstance(Connection connection)
        {
            string languages = SGD.GET("device.languages", connection).Trim().ToLowerInvariant();
            PrinterLanguage language;
            if (languages.Contains("zpl"))
            {
                language = PrinterLanguage.ZPL;
            }
            else if (languages.Contains("line_print"))
            {
                language = PrinterLanguage.LINE_PRINT;
            }
            else if (languages.Contains("cpcl"))
            {
                language = PrinterLanguage.CPCL;
            }
            else
            {
                throw new ZebraPrinterLanguageUnknownException("Unknown printer language: '" + languages + "'");
            }
            return new ZebraPrinterImpl(connection, language);
        }

        /// <summary>
        /// Returns <paramref name="printer"/> as a Link-OS printer, or null when the printer reports
        /// no Link-OS version in its "appl.link_os_version" setting.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        public static ZebraPrinterLinkOs CreateLinkOsPrinter(ZebraPrinter printer)
        {
            if (printer is ZebraPrinterLinkOs linkOsPrinter)
            {
                return linkOsPrinter;
            }
            try
            {
                LinkOsInformation information = new LinkOsInformation(SGD.GET("appl.link_os_version", printer.Connection));
                return new ZebraPrinterLinkOsImpl(printer.Connection, printer.PrinterControlLanguage, information);
            }
            catch (NotALinkOsPrinterException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the Link-OS printer on <paramref name="connection"/> (open).
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        /// <exception cref="ZebraPrinterLanguageUnknownException">If the printer reports no known language.</exception>
        /// <exception cref="NotALinkOsPrinterException">If the printer does not run Link-OS.</exception>
        public static ZebraPrinterLinkOs GetLinkOsPrinter(Connection connection)
        {
            return CreateLinkOsPrinter(GetInstance(connection)) ?? throw new NotALinkOsPrinterException();
        }
    }
}
