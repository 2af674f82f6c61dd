using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer reached over a connection, in the control language it is set to. Made by
    /// <see cref="ZebraPrinterFactory"/>.
    /// </summary>
    public interface ZebraPrinter : ToolsUtil
    {
        /// <summary>
        /// The connection to the printer.
        /// </summary>
        Connection Connection { get; }

        /// <summary>
        /// The control language the printer was found to use.
        /// </summary>
        PrinterLanguage PrinterControlLanguage { get; }
    }
}
