namespace Zebra.Sdk.Printer
{
    /// <summary>
    /// A printer running Link-OS. Made by <see cref="ZebraPrinterFactory.CreateLinkOsPrinter"/> or
    /// <see cref="ZebraPrinterFactory.GetLinkOsPrinter"/>.
    /// </summary>
    public interface ZebraPrinterLinkOs : ZebraPrinter
    {
        /// <summary>
        /// The Link-OS version of the printer.
        /// </summary>
        LinkOsInformation LinkOsInformation { get; }
    }
}
