/*
 * Updates a printer's firmware from a local file, skipping the update when the printer already
 * reports the file's version unless --force is given. Run builds and opens a connection from the
 * first positional argument, reads both versions, and only then asks for a Link-OS view of the
 * printer to send the file. A handler built from lambdas shares state with Run: it replaces the
 * captured connection with the one the printer reports when it comes back online, and it sets
 * firmwareDownloadComplete, which the error path reads.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.Util.Internal;

namespace Zebra.Sdk.CommandLine.Commands.Internal {
    internal class FirmwareUpdateCommand : Command {

        /// <summary>
        /// Parsed with long.Parse. When the flag is absent, Run passes 0 on to the update call.
        /// </summary>
        private static Option TIMEOUT_OPTION = new Option("t", "timeout", "Timeout for the firmware to download, defaults to 180,000 (3 mins)").AddArg("mills", true);
        public static Option FORCE_OPTION = new Option("f", "force", "Update firmware even if the printer is up to date");

        /// <summary>
        /// Slots of the two required positional arguments, matching TWO_ARG_RANGE: the printer
        /// connection first, the firmware file second.
        /// </summary>
        private const int CONNECTION_ARG_INDEX = 0;
        private const int FIRMWARE_FILE_INDEX = 1;

        /// <summary>
        /// Set by the download-complete callback and read in the error path. It is never reset in
        /// this class, so it carries over if Run is called twice on one instance.
        /// </summary>
        private bool firmwareDownloadComplete = false;

        public FirmwareUpdateCommand() {
            this.options.Add(TIMEOUT_OPTION);
            this.options.Add(FORCE_OPTION);
            this.options.Add(ZebraCommandConstants.DRIVER_OPTION);
            this.options.Add(ZebraCommandConstants.USB_OPTION);
            this.options.Add(ZebraCommandConstants.TCP_OPTION);
            this.options.Add(ZebraCommandConstants.BLUETOOTH_OPTION);

            this.groups.Add(ZebraCommandConstants.TCP_USB_GROUP);
        }

        public override string CommandName {
            get { return "update"; }
        }

        public override string Description {
            get { return "Updates the firmware on the printer."; }
        }
        
        public override void Run(ParsedArguments opts) {
            long timeout = opts.ContainsOption(TIMEOUT_OPTION) ? long.Parse(opts.GetOptionArgument(TIMEOUT_OPTION)) : 0;

            string connString = GetConnectionFromArgs(opts, opts.GetArg(CONNECTION_ARG_INDEX));
            string fwFilePath = opts.GetArg(FIRMWARE_FILE_INDEX);

            VerbosePrint("Starting firmware update, this may take a while.");
            Connection connection = ConnectionBuilder.Build(connString);
            // The connection is opened before the try block, so a failure to open leaves nothing
            // to close. From here on, the outer finally closes it.
            connection.Open();

            try {
                string firmwareVersion = FirmwareUtil.GetFWVersionFromPrinterConnection(connection);
                string firmwareFileVersion = String.Empty;
                // The file is opened only to read its embedded version and is closed before the
                // update, which is given the path instead.
                using (FileStream fwFile = new FileStream(fwFilePath, FileMode.Open, FileAccess.Read)) {
                    firmwareFileVersion = FirmwareUtil.ExtractFirmwareVersion(fwFile);
                }
                // Example: the printer reports version A, the file reports B, and there is no
                // --force, so the update runs. If the versions match and --force is absent, the
                // else branch only prints a message.
                bool shouldUpgrade = opts.ContainsOption(FORCE_OPTION) || !FirmwareUtil.FirmwareVersionsMatch(firmwareVersion, firmwareFileVersion);

                if(shouldUpgrade) {
                    ZebraPrinter printer = ZebraPrinterFactory.GetInstance(connection);
                    // A null result means the printer is not Link-OS. That case closes the
                    // connection and throws NotALinkOsPrinterException.
                    ZebraPrinterLinkOs linkOsPrinter = ZebraPrinterFactory.CreateLinkOsPrinter(printer);
                    if (linkOsPrinter != null) {
                        try {
                            FirmwareUpdateHandler handler = new CommandLineFirmwareUpdateHandler {
                                printerOnline =  (ZebraPrinterLinkOs zebraPrinter, string newFirmwareVersion) => {
                                    // Replaces the connection captured from Run, so the finally
                                    // blocks close the connection the handler last reported.
                                    connection = zebraPrinter.Connection;
                                },
                                firmwareDownloadComplete = () => {
                                    firmwareDownloadComplete = true;
                                },
                                progressUpdate = (int bytesWritten, int totalBytes) => {
                                },
                            };

                            if (String.IsNullOrEmpty(firmwareFileVersion)) {
                                VerboseFormatPrint("Updating printer firmware...\n");
                            } else {
                                VerboseFormatPrint("Current printer firmware is {0}, upgrading to {1}...\n", firmwareVersion, firmwareFileVersion);
                            }

                            // The update call receives this wrapper, not the bare handler.
                            FirmwareUpdateHandlerVerboseDecorator handler2 = new FirmwareUpdateHandlerVerboseDecorator(isVerbose, connString, 
                                fwFilePath, handler);
                            try {
                                linkOsPrinter.UpdateFirmwareUnconditionally(fwFilePath, timeout, handler2);
                            } catch (Exception) {
                                // Prints a hint to the console, then rethrows with throw;, which
                                // keeps the original stack trace.
                                Console.WriteLine("Error updating printer firmware.");
                                Console.WriteLine("Please check if your printer is online and try again.");
                                throw;
                            }
                        } catch (Exception) {
                            // Adds a newline in verbose output only if the download had not
                            // finished, then rethrows. The inner finally closes the connection in
                            // either case.
                            if (!firmwareDownloadComplete) {
                                VerboseFormatPrint("\n");
                            }
                            throw;
                        } finally {
                            connection.Close();
                        }
                    } else {
                        connection.Close();
                        throw new NotALinkOsPrinterException();
                    }
                } else {
                    VerboseFormatPrint("Printer is up to date with firmware version {0}, not updating printer.\n", firmwareFileVersion);
                    VerboseFormatPrint("Send with -f option to send anyways.\n");
                    connection.Close();
                }
            } finally {
                // Runs on every path, including when reading a version or opening the firmware
                // file throws.
                connection.Close();
            }
        }
        
        /// <summary>
        /// Overrides the three callbacks with empty bodies. The behaviour Run needs comes from the
        /// delegate members set in its object initializer.
        /// </summary>
        private class CommandLineFirmwareUpdateHandler : FirmwareUpdateHandler {

            public override void FirmwareDownloadComplete() {
            }

            public override void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion) {
            }

            public override void ProgressUpdate(int bytesWritten, int totalBytes) {
            }
        }

        protected override Range ExpectedArgRange {
            get { return ZebraCommandConstants.TWO_ARG_RANGE; }
        }

        public override string HelpMessage {
            get { return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <printer> <firmwareFile> [<options>]\n",ZebraCommandConstants.CMD_PREFIX, CommandName)); }
        }

        public override string GetExamples() {
            StringBuilder sb = new StringBuilder();
            
            sb.Append("Update the firmware on printer at 1.2.3.4\n");
            sb.AppendFormat("\t{0} {1} {2} {3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, "1.2.3.4", "/path/to/firmware.zpl");
            
            sb.Append("Update the firmware via ZDesigner Driver\n");
            sb.AppendFormat("\t{0} {1} {2} {3} --{4}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, "\"ZDesigner QLn320\"", 
                                "/path/to/firmware.zpl", ZebraCommandConstants.DRIVER_OPTION.LongName);

            sb.Append("update the firmware via port 6101 and set the timeout to 10 mins\n");
            sb.AppendFormat("\t{0} {1} {2} {3} --{4} {5}\n", ZebraCommandConstants.CMD_PREFIX, CommandName, "1.2.3.4:6101",
                                "/path/to/firmware.zpl", TIMEOUT_OPTION.LongName, "600000");

            sb.Append("Update the firmware via Driverless USB\n");
            sb.AppendFormat("\t{0} {1} {2} {3}\n", ZebraCommandConstants.CMD_PREFIX, CommandName,
                                "\"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\"", "/path/to/firmware.zpl");

            sb.Append("Update the firmware via Bluetooth using verbose mode\n");
            sb.AppendFormat("\t{0} {1} {2} {3} --{4}", ZebraCommandConstants.CMD_PREFIX, CommandName, 
                "BT:11:22:33:44:55:66", "/path/to/firmware.zpl", ZebraCommandConstants.VERBOSE_OPTION.LongName);
            return sb.ToString();
        }
    }
}
