using Zebra.Sdk.Comm;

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

        /// <summary>
        /// Stores the TrueType font read from <paramref name="sourceStream"/> (to its end) on the printer
        /// as <paramref name="pathOnPrinter"/>, e.g. E:FONT.TTF.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        void DownloadTtfFont(Stream sourceStream, string pathOnPrinter);

        /// <summary>
        /// Stores the TrueType extension font read from <paramref name="sourceStream"/> (to its end) on
        /// the printer as <paramref name="pathOnPrinter"/>, e.g. E:FONT.TTE.
        /// </summary>
        /// <exception cref="ConnectionException">If the connection is not open or the I/O fails.</exception>
        void DownloadTteFont(Stream sourceStream, string pathOnPrinter);

        /// <summary>
        /// Sends the firmware file at <paramref name="firmwareFilePath"/>, whatever version the
        /// printer runs, then waits up to <paramref name="timeout"/> milliseconds (180,000 when 0)
        /// for the printer to restart and come back online; <paramref name="handler"/> is told
        /// each step.
        /// </summary>
        /// <exception cref="ConnectionException">If the file cannot be sent or the printer cannot be reached again.</exception>
        /// <exception cref="TimeoutException">If the printer does not come back in time.</exception>
        void UpdateFirmwareUnconditionally(string firmwareFilePath, long timeout, FirmwareUpdateHandler handler);
    }
}
