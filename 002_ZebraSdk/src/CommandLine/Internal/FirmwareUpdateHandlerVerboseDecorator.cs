using System;
using Zebra.Sdk.Printer;

namespace Zebra.Sdk.CommandLine.Internal
{
    /// <summary>
    /// Passes each callback on to another handler and, in verbose mode, first tells the user how
    /// the update goes: the download's progress on one line, its end, and the printer's return.
    /// </summary>
    internal class FirmwareUpdateHandlerVerboseDecorator : FirmwareUpdateHandler
    {
        private readonly bool isVerbose;
        private readonly string connectionString;
        private readonly string firmwareFile;
        private readonly FirmwareUpdateHandler handler;

        /// <summary>
        /// Wraps <paramref name="handler"/>; <paramref name="connectionString"/> and
        /// <paramref name="firmwareFile"/> name the printer and the file in the messages.
        /// </summary>
        public FirmwareUpdateHandlerVerboseDecorator(bool isVerbose, string connectionString, string firmwareFile, FirmwareUpdateHandler handler)
        {
            this.isVerbose = isVerbose;
            this.connectionString = connectionString;
            this.firmwareFile = firmwareFile;
            this.handler = handler;
        }

        /// <summary>
        /// Rewrites the progress line: percentage and bytes sent.
        /// </summary>
        public override void ProgressUpdate(int bytesWritten, int totalBytes)
        {
            if (isVerbose)
            {
                int percent = totalBytes > 0 ? (int)(100L * bytesWritten / totalBytes) : 100;
                Console.Write("\rSending {0} to {1}: {2}% ({3} of {4} bytes)", firmwareFile, connectionString, percent, bytesWritten, totalBytes);
            }
            handler.ProgressUpdate(bytesWritten, totalBytes);
        }

        /// <summary>
        /// Ends the progress line and says that the printer now restarts.
        /// </summary>
        public override void FirmwareDownloadComplete()
        {
            if (isVerbose)
            {
                Console.WriteLine();
                Console.WriteLine("Firmware download complete, waiting for the printer to restart and come back online...");
            }
            handler.FirmwareDownloadComplete();
        }

        /// <summary>
        /// Reports the printer back online with its firmware version.
        /// </summary>
        public override void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion)
        {
            if (isVerbose)
            {
                Console.WriteLine("Printer {0} is back online with firmware version {1}", connectionString, firmwareVersion);
            }
            handler.PrinterOnline(printer, firmwareVersion);
        }
    }
}
