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
