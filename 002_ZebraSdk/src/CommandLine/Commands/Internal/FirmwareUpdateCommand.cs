/*
 * Runs a firmware update on a printer from the command line, taking a connection string and a
 * firmware file path as positional arguments. Run opens the connection, compares the version
 * reported by the printer with the version read from the file, and sends the file only when they
 * differ or the force option is given. The send goes through a Link-OS view of the printer, with a
 * handler whose callbacks record download completion and rebind the connection when the printer
 * comes back online. The handler is wrapped by a verbose decorator before being passed to the
 * update call.
 */
using System;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Internal;
using Zebra.Sdk.CommandLine.Internal;
using Zebra.Sdk.Util.Internal;
using static Zebra.Sdk.CommandLine.Internal.ZebraCommandConstants;

namespace Zebra.Sdk.CommandLine.Commands.Internal
{
    internal class FirmwareUpdateCommand : Command
    {
        /// <summary>
        /// A flag option with no argument; when present, Run skips the version comparison and
        /// always sends the file.
        /// </summary>
        public static Option FORCE_OPTION = new Option("f", "force", "Update firmware even if the printer is up to date");
        /// <summary>
        /// The argument is read in Run with Int64.Parse as milliseconds, so 600000 in the examples
        /// means 10 minutes and 180,000 means 3 minutes.
        /// </summary>
        private static Option TIMEOUT_OPTION = new Option("t", "timeout",
            "Timeout for the firmware to download, defaults to 180,000 (3 mins)").AddArg("mills", true);
        /// <summary>
        /// Positional argument order is fixed: the printer connection comes first and the firmware
        /// file second.
        /// </summary>
        private static readonly int CONNECTION_ARG_INDEX = 0;
        private static readonly int FIRMWARE_FILE_INDEX = 1;
        /// <summary>
        /// Set only by the handler's download-complete callback; the failure path reads it to
        /// decide whether to emit an extra verbose newline.
        /// </summary>
        private bool firmwareDownloadComplete = false;

        public FirmwareUpdateCommand()
        {
            options.Add(TIMEOUT_OPTION);
            options.Add(FORCE_OPTION);
            options.Add(DRIVER_OPTION);
            options.Add(USB_OPTION);
            options.Add(TCP_OPTION);
            options.Add(BLUETOOTH_OPTION);
            // The TCP/USB option group is registered alongside the connection-type options added
            // above it.
            groups.Add(TCP_USB_GROUP);
        }
        public override string CommandName
        {
            get { return "update"; }
        }
        public override string Description
        {
            get { return "Updates the firmware on the printer."; }
        }
        public override void
           Run(ParsedArguments opts)
        {
            // When the option is absent the timeout is 0, and how 0 is treated is left to the
            // update call; a non-numeric argument makes Int64.Parse throw before any connection is
            // built.
            long timeout =
                opts.ContainsOption(TIMEOUT_OPTION) ? Int64.Parse(opts
                .GetOptionArgument(TIMEOUT_OPTION)) : 0L;
            string connectionString = GetConnectionFromArgs(opts, opts
           .GetArg(CONNECTION_ARG_INDEX));
            string firmwareFile = opts.GetArg(FIRMWARE_FILE_INDEX);

            VerbosePrint("Starting firmware update, " + "this may take a while.");
            // The connection is opened outside the try, so if Open throws, the finally that closes
            // the connection is never reached.
            var connection = ConnectionBuilder.Build(connectionString);
            connection.Open();
            try
            {
                // The version is read from the live printer first, then from the file; the file
                // stream is disposed before the update, which receives only the path.
                string printerFwVersion =
                    FirmwareUtil.GetFWVersionFromPrinterConnection(connection);
                string newFirmwareVersion = string.Empty;
                using (FileStream fileStream = new FileStream(firmwareFile, FileMode.Open, FileAccess.Read))
                {
                    newFirmwareVersion = FirmwareUtil.ExtractFirmwareVersion(fileStream);
                }
                // Example: if the printer reports the same version as the file, no update happens
                // unless force is given; a mismatch or force leads into the update branch.
                bool needsFwUpdate = opts.ContainsOption(FORCE_OPTION) ||
                                     !FirmwareUtil.FirmwareVersionsMatch(printerFwVersion, newFirmwareVersion);
                if (needsFwUpdate)
                {
                    // The generic printer is only a step toward the Link-OS view; a null Link-OS
                    // view sends control to the else branch, which throws
                    // NotALinkOsPrinterException.
                    ZebraPrinter printer = ZebraPrinterFactory.GetInstance(connection);
                    ZebraPrinterLinkOs linkOsPrinter =
                        ZebraPrinterFactory.CreateLinkOsPrinter(printer);
                    if (linkOsPrinter != null)
                    {
                        try
                        {
                            try
                            {
                                FirmwareUpdateHandler handler = new CommandLineFirmwareUpdateHandler
                                {
                                    printerOnline = (ZebraPrinterLinkOs zebraPrinter,
                                        string firmwareVersion) =>
                                    {
                                        // Reassigns the captured local, so the later Close calls
                                        // in this method act on the connection carried by the
                                        // printer reported online.
                                        connection = ((ZebraPrinter)zebraPrinter).Connection;
                                    },
                                    firmwareDownloadComplete = () =>
                                    {
                                        firmwareDownloadComplete = true;
                                    },
                                    progressUpdate = (bytesWritten, totalBytes) => { }
                                };
                                // An empty version from the file selects the generic message,
                                // since there is nothing to show as the target version.
                                if (String.IsNullOrEmpty(newFirmwareVersion))
                                {
                                    VerboseFormatPrint("Updating printer firmware...\n");
                                }
                                else
                                {
                                    VerboseFormatPrint("Current printer firmware is {0}, upgrading to {1}...\n", printerFwVersion, newFirmwareVersion);
                                }

                                // The decorator receives the verbose flag, connection string and
                                // file path together with the inner handler, and this wrapper is
                                // what the update call sees.
                                FirmwareUpdateHandler fwUpdateHandlerDelegator =
                                    new FirmwareUpdateHandlerVerboseDecorator(isVerbose, connectionString, firmwareFile, handler);
                                try
                                {
                                    // The update call is the unconditional variant, because the
                                    // version decision has already been made above.
                                    linkOsPrinter.UpdateFirmwareUnconditionally(firmwareFile, timeout,
                                        fwUpdateHandlerDelegator);
                                }
                                catch (Exception)
                                {
                                    // These messages print for any exception from the update, and
                                    // the exception is then rethrown to the enclosing handlers.
                                    Console.WriteLine("Error updating printer firmware.");
                                    Console.WriteLine("Please check if your printer is online and try again.");
                                    throw;
                                }
                            }
                            catch (Exception)
                            {
                                // The extra newline is printed only when the failure happened
                                // before the download-complete callback fired.
                                if (!firmwareDownloadComplete)
                                {
                                    VerboseFormatPrint("\n");
                                }
                                throw;
                            }
                        }
                        finally
                        {
                            // Closes the connection on success and failure alike; the outer
                            // finally at the end of Run calls Close on it again.
                            connection.Close();
                        }
                    }
                    else
                    {
                        connection.Close();
                        throw new NotALinkOsPrinterException();
                    }
                }
                else
                {
                    // With an empty file version this message shows an empty version string.
                    VerboseFormatPrint("Printer is up to date with firmware version {0}, not updating printer.\n", newFirmwareVersion);
                    VerboseFormatPrint("Send with -f option to send anyways.\n");
                    connection.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Adapts the SDK's handler base class to three delegate fields, each invoked only when
        /// set, so a null callback is skipped.
        /// </summary>
        private class CommandLineFirmwareUpdateHandler : FirmwareUpdateHandler
        {
            internal Action<ZebraPrinterLinkOs, string> printerOnline;
            internal Action firmwareDownloadComplete;
            internal Action<int, int> progressUpdate;

            public override void FirmwareDownloadComplete()
            {
                firmwareDownloadComplete?.Invoke();
            }
            public override void PrinterOnline(ZebraPrinterLinkOs printer, string firmwareVersion)
            {
                printerOnline?.Invoke(printer, firmwareVersion);
            }
            public override void ProgressUpdate(int bytesWritten, int totalBytes)
            {
                progressUpdate?.Invoke(bytesWritten, totalBytes);
            }
        }

        /// <summary>
        /// Exactly two positional arguments, the connection and the firmware file.
        /// </summary>
        protected override CommandRange ExpectedArgRange
        {
            get { return TWO_ARG_RANGE; }
        }
        public override string HelpMessage
        {
            get
            {
                return GetDefaultHelpWithCustomUsage(string.Format("usage: {0} {1} <printer> " +
                    "<firmwareFile> [<options>]\n", CMD_PREFIX,
               CommandName));
            }
        }
        /// <summary>
        /// Each example line uses the same argument order that Run reads: printer first, then
        /// firmware file, then options.
        /// </summary>
        public override string GetExamples()
        {
            StringBuilder examplesBuilder = new StringBuilder();
            examplesBuilder.Append("Update the firmware on printer at 1.2.3.4\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4 /path/to/firmware.zpl\n",
           CMD_PREFIX, CommandName);
            examplesBuilder.Append("Update the firmware via ZDesigner Driver\n");
            examplesBuilder.AppendFormat("\t{0} {1} \"ZDesigner QLn320\" /path/to/firmware.zpl --{2}\n", CMD_PREFIX, CommandName, DRIVER_OPTION.LongName);
            examplesBuilder.Append("update the firmware via port 6101 and set the timeout to 10 mins\n");
            examplesBuilder.AppendFormat("\t{0} {1} 1.2.3.4:6101 /path/to/firmware.zpl --{2} 600000\n",
           CMD_PREFIX, CommandName, TIMEOUT_OPTION.LongName);
            examplesBuilder.Append("Update the firmware via Driverless USB\n");
            examplesBuilder.AppendFormat("\t{0} {1} \"USB_DIRECT:\\\\?\\usb#vid_0a5f&pid_00f2#imz220#...\" " +
                "/path/to/firmware.zpl\n", CMD_PREFIX, CommandName);
            examplesBuilder.Append("Update the firmware via Bluetooth using verbose mode\n");
            examplesBuilder.AppendFormat("\t{0} {1} BT:11:22:33:44:55:66 /path/to/firmware.zpl --{2}",
           CMD_PREFIX, CommandName, VERBOSE_OPTION.LongName);
            return examplesBuilder.ToString();
        }
    }
}
